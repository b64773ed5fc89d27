/*
 * Shows a magnet visual on a player for a set time. Apply activates this object, starts a timer
 * coroutine and plays a looping sound for the local player. Unapply is called by the timer or from
 * outside, and it stops both and hides the object.
 */
using System.Collections;
using Game.Actors;
using Game.Managers;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Buffs
{
   public class MagnetEffect : MonoBehaviour, IBuffEffect<Player>
   {
      public Player Target { get; set; }

      IEnumerator _process;

      public void Apply(Player target, float duration)
      {
         this.Target = target;
         // A timer still running from an earlier Apply is stopped, so it cannot end this one early.
         if (_process != null)
         {
            StopCoroutine(_process);
         }
         _process = OnEnd(duration);

         // The object is activated before the coroutine starts, because Unity cannot start a
         // coroutine on an inactive object.
         gameObject.SetActive(true);

         if (target.data.isLocal)
         {
            AudioManager.Instance.PlaySfx("boost_magnet_loop", true, AudioManager.Instance.sfxBoostSource, 0.85f);
         }

         StartCoroutine(_process);
      }

      public void Unapply()
      {
         if (_process != null)
         {
            StopCoroutine(_process);
            _process = null;

            if (Target.data.isLocal)
            {
               AudioManager.Instance.StopSfx("boost_magnet_loop");
            }
         }

         gameObject.SetActive(false);
      }

      IEnumerator OnEnd(float duration)
      {
         yield return new WaitForSeconds(duration);

         Unapply();
      }
   }
}
