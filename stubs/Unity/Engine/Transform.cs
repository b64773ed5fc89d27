// Stand-in for UnityEngine's Transform and RectTransform: a parent/child hierarchy with local and world
// position, rotation and scale (anchoredPosition aliases localPosition.x/y).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform parentInternal;
        internal readonly List<Transform> children = new();

        internal Transform() { }

        public override Transform transform => this;
        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = Quaternion.Normalize(value); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentInternal == null ? m_LocalPosition : parentInternal.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentInternal == null ? m_LocalRotation : parentInternal.rotation * m_LocalRotation;
            set => localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentInternal == null ? m_LocalScale : Vector3.Scale(parentInternal.lossyScale, m_LocalScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            p = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return parentInternal == null ? p : parentInternal.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentInternal != null) p = parentInternal.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
        }

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;
            for (var t = p; t != null; t = t.parentInternal)
                if (t == this) { Debug.LogError("SetParent: a transform cannot be parented to itself or its child."); return; }
            if (p == parentInternal) return;
            bool wasActive = go != null && go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentInternal?.children.Remove(this);
            parentInternal = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                m_LocalScale = p == null ? ws : Div(ws, p.lossyScale);
            }
            if (go != null && wasActive != go.activeInHierarchy) EngineHost.Refresh(go);
        }

        internal void AttachSilently(Transform p) { parentInternal = p; p.children.Add(this); }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;

        public RectTransform() { }

        /// <summary>
        /// Always x and y of localPosition here, while in Unity anchoredPosition is the pivot's
        /// offset from the anchor reference point, which equals localPosition only when anchors and
        /// pivot coincide with the parent's centre.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }
}
