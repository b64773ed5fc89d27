/*
 * Keeps two static maps. One maps each prefab to its list of idle instances. The other maps each
 * instance a pool made to its prefab, so Recycle can find the list an object goes back to. Spawn
 * takes from the end of that list and skips entries Unity has destroyed. CreatePool tops a list up
 * to a given size and clears destroyed entries from both maps. Neither map has any locking.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utils.Optimizations
{
    /// <summary>
    /// Pools of inactive instances per prefab. Spawn reuses one (or instantiates) and sends it
    /// OnPoolSpawn once active; Recycle sends OnPoolRecycle, deactivates it and puts it back.
    /// Recycling an object twice is ignored; an object that no pool made is destroyed.
    /// </summary>
    public static class ObjectPool
    {
        /// <summary>
        /// Lists are created on first use by GetPool and never removed, even when they are empty.
        /// </summary>
        private static readonly Dictionary<GameObject, List<GameObject>> _pooled = new Dictionary<GameObject, List<GameObject>>();
        /// <summary>
        /// An entry stays while its instance is active, so a spawned object can still be recycled.
        /// Entries for destroyed objects remain until the next CreatePool call.
        /// </summary>
        private static readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();

        public static void CreatePool(GameObject prefab, int initialPoolSize)
        {
            List<GameObject> list = GetPool(prefab);
            // Instances of an earlier scene are gone once that scene unloads.
            list.RemoveAll(obj => obj == null);
            // The keys are copied with ToList first, because removing from a Dictionary while
            // enumerating its Keys throws.
            foreach (GameObject dead in _prefabOf.Keys.Where(obj => obj == null).ToList())
            {
                _prefabOf.Remove(dead);
            }
            while (list.Count < initialPoolSize)
            {
                GameObject obj = Object.Instantiate(prefab);
                obj.SetActive(false);
                _prefabOf[obj] = prefab;
                list.Add(obj);
            }
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            List<GameObject> list = GetPool(prefab);
            GameObject obj = null;
            // Destroyed instances compare equal to null in Unity, so they are popped and dropped
            // here. If every entry was destroyed, obj stays null and a new instance is made below.
            while (obj == null && list.Count > 0)
            {
                obj = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
            }
            if (obj == null)
            {
                obj = Object.Instantiate(prefab);
                _prefabOf[obj] = prefab;
            }
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(true);
            obj.SendMessage("OnPoolSpawn", SendMessageOptions.DontRequireReceiver);
            return obj;
        }

        public static void Recycle(GameObject obj)
        {
            GameObject prefab;
            if (!_prefabOf.TryGetValue(obj, out prefab))
            {
                Object.Destroy(obj);
                return;
            }
            List<GameObject> list = GetPool(prefab);
            // Contains scans the list linearly.
            if (list.Contains(obj))
            {
                return;
            }
            obj.SendMessage("OnPoolRecycle", SendMessageOptions.DontRequireReceiver);
            obj.SetActive(false);
            list.Add(obj);
        }

        public static void Recycle<T>(T obj) where T : Component
        {
            Recycle(obj.gameObject);
        }

        private static List<GameObject> GetPool(GameObject prefab)
        {
            List<GameObject> list;
            if (!_pooled.TryGetValue(prefab, out list))
            {
                list = new List<GameObject>();
                _pooled.Add(prefab, list);
            }
            return list;
        }
    }
}
