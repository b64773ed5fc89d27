/*
 * Holds an inspector-filled list of waypoint transforms, draws each one as a yellow sphere in the
 * editor, and returns their positions as a closed loop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garmerel.WaypointSystem
{
   public class WaypointPath : MonoBehaviour
   {
      public List<Transform> wayPointArray = new List<Transform>();// All waypoints are listed by Inpsector

      Vector3[] _cachedPositions = new Vector3[0];

      void OnDrawGizmos() // This function draws all waypoints
      {

         for (int i = 0; i < wayPointArray.Count; i++)
         {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(wayPointArray[i].position, 1.0f);
         }
      }

      public Vector3[] GetLoopPositions()
      {
         // Positions are read once, on the first call, so later moves of the transforms or changes
         // to the list are not seen.
         if (_cachedPositions.Length == 0)
         {
            _cachedPositions = new Vector3[wayPointArray.Count + 1];

            for (int i = 0; i < wayPointArray.Count; i++)
            {
               _cachedPositions[i] = wayPointArray[i].position;
            }

            // The first point is repeated at the end to close the loop, so 4 waypoints give 5
            // positions. With an empty list, the single slot stays the zero vector.
            _cachedPositions[wayPointArray.Count] = _cachedPositions[0];
         }

         return _cachedPositions;

      }

      /// <summary>
      /// This stays 0 until GetLoopPositions has run.
      /// </summary>
      public int CachedPointsLength { get { return _cachedPositions.Length; } }

   }
}
