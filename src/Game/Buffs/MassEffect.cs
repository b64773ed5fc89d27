/*
 * Shows a mass visual for a set time, textured like the player's ball, using the same timer flow
 * as the other buffs but with no sound. While a target is set, Update keeps the visual's roll at
 * half the ball's roll.
 */
using System.Collections;
using Game.Actors;
using UnityEngine;

namespace Game.Buffs
{
   public class MassEffect : MonoBehaviour, IBuffEffect<Player>
   {
       IEnumerator _process;

      public Player Target { get; set; }

      public void Apply(Player target, float duration)
      {
         var targetMeshRenderer = target.ball.GetComponent<MeshRenderer>();

         Target = target;
         // A timer still running from an earlier Apply is stopped, so it cannot end this one early.
         if (_process != null)
         {
            StopCoroutine(_process);
         }
         _process = OnEnd(duration);

         // The ball's main texture is copied onto this object's own material so the visual matches
         // the ball.
         GetComponent<MeshRenderer>().material.SetTexture("_MainTex", targetMeshRenderer.material.GetTexture("_MainTex"));

         gameObject.SetActive(true);

         StartCoroutine(_process);
      }

      public void Unapply()
      {
         if (_process != null)
         {
            StopCoroutine(_process);
            _process = null;
         }

         gameObject.SetActive(false);
      }

      IEnumerator OnEnd(float duration)
      {
         yield return new WaitForSeconds(duration);

         Unapply();
      }

      void Update()
      {
         if (Target != null)
         {
            // Only the z angle follows the ball, and it is halved: a ball at 120 degrees gives 60.
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, Target.ball.rotation.eulerAngles.z / 2);
         }
      }
   }
}
