/*
 * View lifecycle of load, open, show or hide, and close, with loose object options.
 */
using UnityEngine;

namespace Game.UI {
	public interface IView {
		
		void Load(params object[] options);
		void Open(params object[] options);
		void Show(bool silent = false);
		void Hide();
		void Close();
		
	}
		
}
