using DG.Tweening;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Push and pop animation of a Panel or Popup. Initialize captures the authored layout once,
    /// PreInitPush parks the elements where Push starts, and Push and Pop build a new, unplayed
    /// Sequence on every read.
    /// </summary>
    public abstract class Transition : MonoBehaviour
    {
        public abstract void Initialize();

        public virtual void PreInitPush()
        {
        }

        public abstract Sequence Push { get; }

        public abstract Sequence Pop { get; }
    }
}
