/*
 * Push takes a UIView and shows it unless show is false, while Pop takes nothing.
 */
namespace Game.UI {
	public interface IUINavigationController {
		void Push(UIView pushedView, bool show = true);
		void Pop();
	}
	
}
