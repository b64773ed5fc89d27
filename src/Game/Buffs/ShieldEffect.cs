/*
 * Shows a shield visual on a player, with a looping armor sound for the local player. A timer or
 * an outside Unapply call removes it.
 */
using System.Collections;
using Game.Actors;
using Game.Managers;
using UnityEngine;

namespace Game.Buffs
{
   public class ShieldEffect : MonoBehaviour, IBuffEffect<Player>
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

         gameObject.SetActive(true);

         if (target.data.isLocal)
         {
            AudioManager.Instance.PlaySfx("boost_armor_loop", true, AudioManager.Instance.sfxBoostSource, 0.85f);
         }

         // For a local player flagged isNoob, the timer is created but never started, so the
         // shield stays until Unapply is called from elsewhere. Because _process is set, that call
         // still stops the sound.
         if (target.data.isLocal && target.data.isNoob)
            return;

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
               AudioManager.Instance.StopSfx("boost_armor_loop");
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
