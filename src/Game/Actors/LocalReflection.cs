using UnityEngine;

namespace Game.Actors
{
	/// <summary>
	/// Box-projected reflection of the ball: while enabled, hands the bounds of the level's
	/// ReflectionBox (its position and scale) to the ball's material every frame.
	/// </summary>
	[RequireComponent(typeof(MeshRenderer))]
	public class LocalReflection : MonoBehaviour
	{
		public GameObject reflectionBox;

		private Material _material;

		private void Awake()
		{
			_material = GetComponent<MeshRenderer>().material;
		}

		private void LateUpdate()
		{
			if (reflectionBox == null)
			{
				return;
			}
			Vector3 min = reflectionBox.transform.position - reflectionBox.transform.localScale / 2f;
			Vector3 max = reflectionBox.transform.position + reflectionBox.transform.localScale / 2f;
			_material.SetFloat("_BoxMinX", min.x);
			_material.SetFloat("_BoxMinY", min.y);
			_material.SetFloat("_BoxMinZ", min.z);
			_material.SetFloat("_BoxMaxX", max.x);
			_material.SetFloat("_BoxMaxY", max.y);
			_material.SetFloat("_BoxMaxZ", max.z);
		}
	}
}
