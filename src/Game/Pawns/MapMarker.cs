/*
 * Keeps a static list of meals whose minimap icon is showing. Setting isActive to true spawns a
 * pooled icon under the minimap and adds the marker to Shown. Setting it to false removes the
 * marker and recycles the icon.
 */
using System.Collections.Generic;
using Game.Match;
using Garmerel.Utils;
using UnityEngine;
using Utils.Optimizations;

namespace Game.Pawns
{
    /// <summary>
    /// Minimap marker of a meal. While isActive, a marker from the level's map marker pool sits on
    /// the minimap, which places it.
    /// </summary>
    public class MapMarker : MonoBehaviour
    {
        /// <summary>
        /// Shared by every marker and read by the minimap each frame. A marker is listed here
        /// exactly while it holds an icon.
        /// </summary>
        internal static readonly List<MapMarker> Shown = new List<MapMarker>();

        private GameObject _icon;

        internal Transform Icon
        {
            get { return _icon.transform; }
        }

        public bool isActive
        {
            get { return _icon != null; }
            set
            {
                if (value == isActive)
                {
                    return;
                }
                if (value)
                {
                    var levelController = FastSingleton<GMatch>.Instance.levelController;
                    _icon = ObjectPool.Spawn(levelController.mapMarkerPrefab, Vector3.zero, Quaternion.identity);
                    _icon.transform.SetParent(levelController.uiGameController.mapController.transform, false);
                    Shown.Add(this);
                }
                else
                {
                    Shown.Remove(this);
                    ObjectPool.Recycle(_icon);
                    _icon = null;
                }
            }
        }

        /// <summary>
        /// Drops a destroyed marker from Shown so the minimap stops reading it. List.Remove does
        /// nothing if the marker was not listed.
        /// </summary>
        private void OnDestroy()
        {
            Shown.Remove(this);
        }
    }
}
