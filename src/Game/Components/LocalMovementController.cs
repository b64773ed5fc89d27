/*
 * Each frame, moves the object along the camera's forward direction with the vertical part
 * removed, so the speed scales with that flattened length.
 */
using UnityEngine;

namespace Game.Components
{
   public class LocalMovementController : MonoBehaviour
   {
      public Camera cam;
      public float speed;

      void Update()
      {
         var localMoveVec = cam.transform.forward;
         localMoveVec.y = 0;
         transform.position += localMoveVec * speed * Time.deltaTime;
      }
   }
}
