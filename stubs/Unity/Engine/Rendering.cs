// Stand-in for UnityEngine's rendering, audio and physics components and assets (Renderer, Material,
// Texture2D, Sprite, Camera, Canvas, ParticleSystem, AudioSource, Rigidbody, ...): state holders, nothing is
// drawn or heard. Also the namespaces UnityEngine.Rendering and UnityEngine.SocialPlatforms.Impl.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// A new shader is returned for any name, unlike Unity, which gives null when no shader of
        /// that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string key, T fallback) => props.TryGetValue(key, out var v) && v is T t ? t : fallback;
        /// <summary>
        /// True only for names already set on this material (or with the "#ST" suffix), whereas
        /// Unity answers from the properties its shader declares, whether or not they were set.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name) || props.ContainsKey(name + "#ST");
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get(name, default(Color));
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => props[name] = (float)value;
        public int GetInt(string name) => (int)Get(name, 0f);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureScale(string name, Vector2 value) => props[name + "#scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "#scale", Vector2.one);
        public void SetTextureOffset(string name, Vector2 value) => props[name + "#offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "#offset", Vector2.zero);

        internal override Object CloneAsset() => new Material(this);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new();
        public bool isEmpty => values.Count == 0;
        public void Clear() => values.Clear();
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : default;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? (float)v : 0f;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        Material instance;
        readonly MaterialPropertyBlock block = new();
        internal bool visibleSent;

        public bool enabled { get => m_Enabled; set { m_Enabled = value; if (go != null) EngineHost.UpdateVisible(go); } }
        public bool isVisible => go != null && go.activeInHierarchy && m_Enabled;
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }

        // Reading gives this renderer its own copy of the material (made once, again after an assignment).
        public Material material
        {
            get
            {
                if (instance == null || m_Material != instance)
                {
                    var src = m_Material ?? new Material((Shader)null) { name = "Default-Material" };
                    instance = new Material(src) { name = src.name + " (Instance)" };
                    m_Material = instance;
                }
                return instance;
            }
            set => m_Material = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values.Clear();
            foreach (var p in block.values) dest.values[p.Key] = p.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.values.Clear();
            if (properties != null) foreach (var p in properties.values) block.values[p.Key] = p.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
    }

    public class Texture : Object
    {
        protected Texture() { }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Keeps the bytes (no codec); the size comes from the PNG header or the JPEG frame header.
        public bool LoadImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 4) return false;
            data = (byte[])bytes.Clone();
            if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G')
            {
                width = BigEndian(bytes, 16, 4); height = BigEndian(bytes, 20, 4);
                return true;
            }
            if (bytes[0] == 0xFF && bytes[1] == 0xD8)
                for (int i = 2; i + 8 < bytes.Length;)
                {
                    if (bytes[i] != 0xFF) { i++; continue; }
                    byte marker = bytes[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(bytes, i + 5, 2); width = BigEndian(bytes, i + 7, 2);
                        return true;
                    }
                    i += 2 + BigEndian(bytes, i + 2, 2);
                }
            return false;
        }

        static int BigEndian(byte[] b, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | b[at + i];
            return v;
        }

        /// <summary>
        /// Both encoders return the bytes last passed to LoadImage unchanged, and an empty array if
        /// there were none, while Unity encodes the current pixels into the requested format, so
        /// EncodeToJPG here can return PNG data.
        /// </summary>
        public byte[] EncodeToPNG() => data == null ? Array.Empty<byte>() : (byte[])data.Clone();
        public byte[] EncodeToJPG() => EncodeToPNG();
        /// <summary>
        /// Empty here. In Unity, Apply uploads pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = DefaultSkybox();
        internal static Material DefaultSkybox() => new Material((Shader)null) { name = "Default-Skybox" };
    }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new();
        [SerializeField] float m_FieldOfView = 60f, m_NearClip = 0.3f, m_FarClip = 1000f;

        public Camera() => all.Add(this);

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClip; set => m_NearClip = value; }
        public float farClipPlane { get => m_FarClip; set => m_FarClip = value; }
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                return all.Find(c => c.go != null && c.enabledState && c.go.CompareTag("MainCamera"));
            }
        }

        // Perspective projection: x, y in pixels (origin bottom left), z the distance along the view axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            float t = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((v.x / (z * t * aspect) + 1f) * 0.5f * Screen.width, (v.y / (z * t) + 1f) * 0.5f * Screen.height, v.z);
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] Color m_StartColor = Color.white;
        bool playing;
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        /// <summary>
        /// Stays true until Stop is called, whereas in Unity a non-looping system stops playing
        /// once its duration and particles have run out.
        /// </summary>
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class Rigidbody : Component
    {
        [SerializeField] bool m_FreezeRotation;
        public bool freezeRotation { get => m_FreezeRotation; set => m_FreezeRotation = value; }
    }

    public class SphereCollider : Component
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
    }

    public class AudioClip : Object
    {
        AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        bool playing;
        float startedAt;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }

        // A non-looping clip stops by itself once its length has passed.
        public bool isPlaying => playing && (m_Loop || m_Clip == null || Time.unscaledTime - startedAt < m_Clip.length);

        public void Play() { playing = m_Clip != null; startedAt = Time.unscaledTime; }
        public void Stop() => playing = false;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// These draw nothing here. In Unity they draw in the Scene view, from OnDrawGizmos or
        /// OnDrawGizmosSelected.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class AchievementDescription { }
}
