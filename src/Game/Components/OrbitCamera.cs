/*
 * Keeps the camera orbiting behind a target, pitched by height degrees and yawed to follow the
 * local player's TargetYAngle, at a distance the mouse scroll wheel can change. Awake and Start
 * overwrite the inspector values with remote control data, so those fields hold only defaults
 * until then.
 */
using Game.Match;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Lean;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Components
{
	public class OrbitCamera : MonoBehaviour
	{
		[SerializeField]
		private Rigidbody _mRigidbody;

		[HideInInspector]
		public Camera
			cam;

		public Transform
			target;

		public float
			touchSensitivity = 5.0f;

		public float
			height = 20;

		public float
			distance = 5.0f;

		public float
			xSpeed = 120.0f;

		public float
			ySpeed = 120.0f;

		public float
			yMinLimit = -20f;

		public float
			yMaxLimit = 80f;

		public float
			distanceMin = 0.5f;

		public float
			distanceMax = 15f;

		[Header("Limits")]
		public float
			minSwipeMagnitude = 20;

		public float
			maxSwipeMagnitude = 500;

		public float
			continuousMagnitudeCoeff = 0.25f;

		private ClientData _controls;

		private void Awake()
		{
			cam = GetComponent<Camera>();
			// Freezing rotation stops physics from spinning the camera, since LateUpdate sets its
			// rotation directly.
			_mRigidbody = GetComponent<Rigidbody>();
			if (_mRigidbody != null)
				_mRigidbody.freezeRotation = true;

			_controls = RemoteMutableData.controlData.response.control.client;
			minSwipeMagnitude = _controls.minSwipeMagnitude;
			maxSwipeMagnitude = _controls.maxSwipeMagnitude;
			touchSensitivity = _controls.touchSensitivity;
		}

		private void Start()
		{
			continuousMagnitudeCoeff = _controls.continuousMagnitudeCoeff;
			height = _controls.orbitCamHeight;
			distance = _controls.orbitCamDistance;
		}

		private void LateUpdate()
		{
			if (!target)
			{
				return;
			}

			Quaternion rotation = Quaternion.Euler(height, FastSingleton<GMatch>.Instance.levelController.LocalPlayer.TargetYAngle, 0);
			// With distance 5 and a scroll of 0.1, distance becomes 4.5, clamped to the range
			// distanceMin to distanceMax.
			distance = Mathf.Clamp(distance - Input.GetAxis("Mouse ScrollWheel") * 5f, distanceMin, distanceMax);
			Vector3 localOffset = new Vector3(0.0f, 0.0f, -distance);
			// Rotating the backward offset places the camera distance units behind the target
			// along its own forward axis.
			Vector3 position = rotation * localOffset + target.position;

			transform.rotation = rotation;
			transform.position = position;
		}

		public void SetTarget(GameObject go)
		{
			target = go.transform;
		}
	}
}
