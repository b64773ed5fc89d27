/*
 * Wraps a Unity Button. Every click plays the SfxId sound effect. For DoTween buttons a click also
 * disables the shared EventSystem, plays the subclass's Sequence, and after ReactTime seconds
 * re-enables input and raises OnClick. For None and Unity types the click only plays the sound,
 * and OnClick is not raised from here. Subclasses supply the animation type and the animation
 * object.
 */
using System.Collections;
using DG.Tweening;
using Game.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.Delegates.Shared;
using Garmerel.Utils;

namespace Game.UI
{
	[RequireComponent(typeof (Button))]
	public abstract class UIButton : MonoBehaviour, IButton
	{
		private Button _btn;
		private RectTransform _rectTransform;

		public RectTransform RectTransform {
			get {
				return _rectTransform ?? (_rectTransform = GetComponent<RectTransform>());
			}
		}

		public abstract EUIAnimationType UiAnimationType { get; }
		public abstract object Animation { get; }

		public float ReactTime = 0.25f;
		public string SfxId = "menu_click";
		public event VoidDelegate OnClick;

		void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
			_btn = GetComponent<Button>();
			_btn.onClick.AddListener(OnClickAction);
		}

		void OnDestroy()
		{
			_btn.onClick.RemoveListener(OnClickAction);
			// Drops every subscriber so destroyed buttons no longer hold references to their
			// listeners.
			OnClick = null;
		}

		public void SetAvailableFlag(bool flag)
		{
			_btn.interactable = flag;
		}

		internal void OnClickAction()
		{
			Singleton<AudioManager>.Instance.PlaySfx(SfxId);
			switch (UiAnimationType)
			{
				case EUIAnimationType.None :
				break;

				case EUIAnimationType.DoTween :
				Singleton<GameThreadManager>.Instance.EventSystem.enabled = false;

				// Animation must be a DOTween Sequence for this type; any other object makes the
				// cast throw InvalidCastException.
				var seq = (Sequence) Animation;
				StartCoroutine(OnAnimationComplete(ReactTime));

				seq.Play();
				break;

				case EUIAnimationType.Unity :
				break;
			}
		}

		/// <summary>
		/// The wait is fixed by ReactTime, not by the sequence length: with 0.25, input returns and
		/// OnClick fires a quarter second after the press.
		/// </summary>
		internal IEnumerator OnAnimationComplete(float delay)
		{
			yield return new WaitForSeconds(delay);
			Singleton<GameThreadManager>.Instance.EventSystem.enabled = true;
			if (OnClick != null)
			{
				OnClick();
			}
		}
	}
}
