/*
 * Shows a spikes visual on a player for a set time, with the same timer flow as the other buffs.
 * The boost_spike sound loops for the local player and stops on Unapply.
 */
using System.Collections;
using Game.Actors;
using Game.Managers;
using UnityEngine;

namespace Game.Buffs
{
   public class SpikesEffect : MonoBehaviour, IBuffEffect<Player>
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
            AudioManager.Instance.PlaySfx("boost_spike", true, AudioManager.Instance.sfxBoostSource, 0.85f);
         }

         StartCoroutine(_process);
      }

      public void Unapply()
      {
         // The sound stops only while a timer is tracked, and _process is cleared here. A second
         // Unapply therefore skips the sound and only hides the object again.
         if (_process != null)
         {
            StopCoroutine(_process);
            _process = null;

            if (Target.data.isLocal)
            {
               AudioManager.Instance.StopSfx("boost_spike");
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
