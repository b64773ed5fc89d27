/*
 * Serializable game-server payloads. CmdData pairs a command string with typed data, and the other
 * two structs carry control flags and a turn value.
 */
using System;

namespace Game.Network.SerializableData {

	[System.Serializable]
	public struct CmdData<T> {
		public string cmd;
		public T data;
	}

	[System.Serializable]
	public struct ControlData {
		public bool forward;
		public bool backward;
		public bool left;
		public bool right;
		public bool jump;
		public bool boost;
	}

	[System.Serializable]
	public struct TurnData {
		public float value;
	}

}
