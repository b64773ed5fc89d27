/*
 * Moves the object along a looping waypoint path with DOTween. Each frame it derives speed and
 * heading from the position change since the previous frame, turns itself toward the motion and
 * rolls the ball child. OnWaypointChanged restarts the path at the last point so the movement
 * repeats.
 */
using DG.Tweening;
using Garmerel.WaypointSystem;
using UnityEngine;

namespace Game.Debugs
{
	public class MockMovementController : MonoBehaviour
	{

		public WaypointPath
			waypointPath;

		public Transform
			ball;

		public float
			ballSpeed;

		public float
			containerRotationSpeed = 10;

		public float
			ballRotationSpeed = 20;

		public float
			waypointDuration = 10;

		[Header("Debug")]
		public float
			directionDrawLineLength = 40;

		private Vector3 _prevPosition;

		private SphereCollider _sphereCollider;

		// Use this for initialization
		private void Start()
		{
			_sphereCollider = ball.GetComponent<SphereCollider>();

			_prevPosition = transform.position;

			MoveByPath();
		}

		// Update is called once per frame
		private void Update()
		{
			UpdateRotation();
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.cyan;
			var delta = transform.position - _prevPosition;

			var magnitude = delta.magnitude;
			var direction = delta / magnitude;

			Gizmos.DrawRay(transform.position, direction * directionDrawLineLength);
		}

		private void UpdateRotation()
		{
			var delta = transform.position - _prevPosition;

			// Overwritten every frame, so any inspector value is replaced.
			ballSpeed = delta.magnitude / Time.deltaTime;

			if (delta != Vector3.zero)
			{
				var targetRot = Quaternion.LookRotation(delta);
				// The Lerp factor is deltaTime times the speed, so 0.02 times 10 closes 20% of the
				// remaining angle each frame.
				transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, Time.deltaTime * containerRotationSpeed);

				//Rotating the ball
				var radius = _sphereCollider.radius;
				// Degrees around the local x axis grow with speed, circumference, frame time and
				// ballRotationSpeed.
				ball.transform.Rotate(ballSpeed * 2 * Mathf.PI * radius * Time.deltaTime * ballRotationSpeed, 0, 0);
			}

			// Stored after use so the next delta covers exactly one frame.
			_prevPosition = transform.position;
		}

		private void MoveByPath()
		{
			transform.DOPath(waypointPath.GetLoopPositions(), waypointDuration, PathType.Linear)
					.OnWaypointChange(OnWaypointChanged);
		}

		private void OnWaypointChanged(int waypointIndex)
		{
			// Reaching the last cached point starts a new path tween.
			if (waypointIndex == waypointPath.CachedPointsLength - 1)
			{
				MoveByPath();
			}
		}
	}
}
