/*
 * Holds a player's identity and physical state, raising events when ground contact or mass is set.
 */
using Utils.Delegates.Shared;

namespace Game.Entity
{
	public class PlayerData
	{
		private bool _isGround;
		private float _mass;

		public int
			id;

		public string
			nickname;

		public float
			radius;

		public bool
			isLocal;

		public bool
			isNoob;

		public event BoolDelegate OnGroundPropertyChanged;
		public event VoidDelegate OnMassThresholdReached;

		public bool IsGround
		{
			get => _isGround;
			set
			{
				_isGround = value;
				// Raised on every set, even when the value is unchanged.
				OnGroundPropertyChanged?.Invoke(_isGround);
			}
		}

		public float Mass
		{
			get => _mass;
			set
			{
				_mass = value;
				// Raised on each set at or below 0.54 for the local player only, not just the
				// first crossing.
				if (isLocal && _mass <= 0.54f)
				{
					OnMassThresholdReached?.Invoke();
				}
			}
		}
	}
}
