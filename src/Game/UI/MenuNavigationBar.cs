/*
 * Declares no members of its own, so it behaves as UINavigationBar.
 */
using Game.Managers;
using UnityEngine;

namespace Game.UI
{

public class MenuNavigationBar : UINavigationBar
{

    }

}
