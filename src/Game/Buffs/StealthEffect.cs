/*
 * Hides a player's ball for a set time by swapping its material for stealthMaterial. For remote
 * players the ball renderer and middle trail are also turned off, while the local player hears a
 * looping sound instead. Unapply restores the first material the ball had and re-enables what was
 * hidden. Unlike the other buffs, this effect never changes its own object's active state.
 */
using System.Collections;
using Game.Actors;
using Game.Managers;
using UnityEngine;

namespace Game.Buffs
{
   public class StealthEffect : MonoBehaviour, IBuffEffect<Player>
   {
      public Player Target { get; set; }

      public Material stealthMaterial;
      Material _dballMaterial;

      IEnumerator _process;

      public void Apply(Player target, float duration)
      {
         var targetMeshRenderer = target.ball.GetComponent<MeshRenderer>();
         
         // The ball's material is captured only on the first Apply and before the swap below, so a
         // repeated Apply never records the stealth material as the one to restore.
         if (_dballMaterial == null)
         {
            _dballMaterial = targetMeshRenderer.material;
         }

         this.Target = target;
         // A timer still running from an earlier Apply is stopped, so it cannot end this one early.
         if (_process != null)
         {
            StopCoroutine(_process);
         }
         _process = OnEnd(duration);


         stealthMaterial.SetTexture("_MainTex", targetMeshRenderer.material.GetTexture("_MainTex"));
         targetMeshRenderer.material = stealthMaterial;

         if (!target.data.isLocal) 
         {
            targetMeshRenderer.enabled = false; 
            target.trailMiddle.enabled = false;
         }
         else 
         {
            AudioManager.Instance.PlaySfx("boost_invisible_loop", true, AudioManager.Instance.sfxBoostSource, 0.85f);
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
               AudioManager.Instance.StopSfx("boost_invisible_loop");
            }
         }

         // Target is read here without a check, so Apply must have run first.
         var meshRenderer = Target.ball.GetComponent<MeshRenderer>();
         meshRenderer.material = _dballMaterial;
 
         if (!Target.data.isLocal)
         {
            meshRenderer.enabled = true;
            Target.trailMiddle.enabled = true;
         }
      }

      IEnumerator OnEnd(float duration)
      {
         yield return new WaitForSeconds(duration);

         Unapply();
      }
   }
}
