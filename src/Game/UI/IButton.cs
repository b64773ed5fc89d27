/*
 * Exposes a click event typed with the shared VoidDelegate.
 */
using UnityEngine;
using Utils.Delegates.Shared;

namespace Game.UI {
	public interface IButton {
		event VoidDelegate OnClick;
	}
			
}
