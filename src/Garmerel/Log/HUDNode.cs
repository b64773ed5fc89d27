using UnityEngine;

namespace Garmerel.Log
{
	/// <summary>
	/// Node of the debug HUD tree; HUDWidgets hang under it through their ParentNode.
	/// </summary>
	public class HUDNode : MonoBehaviour
	{
	}
}
