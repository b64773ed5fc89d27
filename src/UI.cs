/*
 * UI element kinds and animation backends, whose zero values are Popup and None.
 */
using UnityEngine;

public enum EUIType {
	Popup,
	Panel,
	NavigationBar,
	Transition,
	Item,
}

public enum EUIAnimationType {
	None,
	DoTween,
	Unity,
}
