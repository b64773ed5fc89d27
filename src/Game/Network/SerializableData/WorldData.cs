/*
 * A world-state snapshot: the local player, other players, meals, a location list and an active
 * boost, plus top-level id, mass, radius and transform arrays. Positions and rotations are plain
 * float arrays rather than Unity types, so converting them happens outside these structs, and
 * their lengths are not checked here.
 */
using UnityEngine;

namespace Game.Network.SerializableData {
	
    [System.Serializable]
	public struct WorldData {
		public Player me;
		public Player[] players;
		public Meal[] meals;
		public Location[] list;
		public Boost boost;
		public int id;
		public int eat;
		public float mass;
		public float radius;
		public float[] position;
		public float[] quaternion;
		public float[] appear;

		[System.Serializable]
		public struct Player {
			public int id;
			public string nickname;
			public float mass;
			public float radius;
			public float[] position;
			public float[] quaternion;
		}

		[System.Serializable]
        public struct Meal {
			public int id;
			public float mass;
			public float radius;
			public float[] position;
		}
		
		[System.Serializable]
		public struct Location {
			public int id;
			public float[] position;
			public float[] quaternion;
		}

		[System.Serializable]
        public struct Boost {
			public string name;
			public float duration;
		}
	}
	
}
