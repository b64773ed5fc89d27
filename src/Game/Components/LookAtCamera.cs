/*
 * Sets the object's rotation every frame to the match camera's rotation, so it faces the same way
 * as that camera.
 */
using Game.Match;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Components
{
   public class LookAtCamera : MonoBehaviour
   {
      void Update()
      {
         transform.rotation = FastSingleton<GMatch>.Instance.levelController.camController.cam.transform.rotation;
      }
   }
}
