/*
 * A serializable root HUDNode entry with an active-on-start flag, plus two node kinds.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using Garmerel.Log;

namespace Garmerel.Log {
	
	[Serializable]
	public struct RootNode {
		public HUDNode node;
		public bool isActiveOnStart;
	}
	
	public enum NodeType {
		Toggle,
		Button,
	}
	
}
