/*
 * Keeps a splash panel visible while at least one request id is outstanding. Show and
 * ShowInfinitely record ids in a list, and a repeated id is refused with a warning. Show also
 * starts a coroutine that runs its callback and releases its id after 1.5 s, while ShowInfinitely
 * ids stay until HideImmediately is called for them. HideImmediately hides the panel once it
 * removes the last id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Managers
{
    public class SplashPanelManager : Singleton<SplashPanelManager>
    {

        [SerializeField]
        private SplashPanel _splashPanel;

        /// <summary>
        /// Decides whether a new request activates the panel or only updates its caption; set by
        /// the request that activates it and cleared when the last id is removed.
        /// </summary>
        private bool _isShowing;

        /// <summary>
        /// Outstanding request ids; each id appears at most once because both show methods refuse
        /// duplicates.
        /// </summary>
        [SerializeField]
        private List<int> _showRequests = new List<int>();

        /// <summary>
        /// Drops all requests without hiding the panel or cancelling a pending onEnd callback.
        /// </summary>
        public void CleanHistory()
        {
            _isShowing = false;
            _showRequests.Clear();
        }

        public void Show(int id, Action onEnd, string description = "")
        {
            // A refused id starts no coroutine, so the onEnd of that call is never invoked.
            if (_showRequests.Contains(id))
            {
                Debug.LogWarning("Can't add splash show request with same id " + id);
                return;
            }

            _showRequests.Add(id);
            // Fixed 1.5 s display. After it, this request's onEnd runs, then its id is released.
            StartCoroutine(EmulateAnimation(id, 1.5f, onEnd));
            // A request made while the panel is already showing only changes the caption.
            if (_isShowing)
            {
                _splashPanel.SetDescription(description);
                Debug.LogWarning("Splash panel already showing");
                return;
            }
            _isShowing = true;
            _splashPanel.gameObject.SetActive(true);
            // The panel keeps the id of the request that activated it; later requests never change
            // it.
            _splashPanel.SetId(id);
            _splashPanel.SetDescription(description);
        }

        public void ShowInfinitely(int id, string description = "")
        {
			if (_showRequests.Contains (id)) 
			{
				Debug.LogWarning ("Can't add splash show request with same id " + id);
				return;
			}

			// No timer is started, so this id stays until HideImmediately(id) or CleanHistory
			// removes it.
			_showRequests.Add (id);
            if (_isShowing)
            {
                _splashPanel.SetDescription(description);
                Debug.Log("Splash panel already showing");
                return;
            }
            _splashPanel.gameObject.SetActive(true);
            _isShowing = true;
            _splashPanel.SetId(id);
            _splashPanel.SetDescription(description);

        }

		public void HideImmediately(int id) {
			// Unknown ids are ignored; for example, after CleanHistory, a pending coroutine's
			// HideImmediately call does nothing.
			if (!_showRequests.Contains (id)) {
				return;
			}

			_showRequests.Remove (id);
			// Example: ids 1 and 2 outstanding; removing 1 leaves one id and the panel stays,
			// removing 2 hides it.
			if (_showRequests.Count == 0) 
			{
				_splashPanel.gameObject.SetActive (false);
				_isShowing = false;
			}
		}

        private IEnumerator EmulateAnimation(int id, float duration, Action onEnd)
        {
            yield return new WaitForSeconds(duration);
            if (onEnd != null)
            {
                onEnd();
            }
            // onEnd runs before the id is released, so the panel is still counted as showing while
            // the callback executes.
            HideImmediately(id);
        }
    }
}
