/*
 * Shows a menu settings panel with sound, music and quality toggles; each click flips its
 * LocalData flag and saves it. Every Show refreshes the toggles from the negated stored flags. The
 * push animation is set up on each show through the OnShow hook added on load.
 */
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Utils;
using Game.Managers;
using Utils.Delegates.Shared;
using Game.UI;
using Game.User;

public class SettingsPanel : Panel
{
	[SerializeField]
	private LiteButton _soundBtn;

	[SerializeField]
	private LiteButton _musicBtn;

	[SerializeField]
	private LiteButton _qualityBtn;

	[SerializeField]
	private Transition _uiTransition;


	protected override void OnLoad(params object[] options)
	{
		base.OnLoad(options);

		_soundBtn.OnClick += OnSoundBtnClick;
		_musicBtn.OnClick += OnMusicBtnClick;
		_qualityBtn.OnClick += OnQualityBtnClick;

		_uiTransition.Initialize();
		OnShow += InitPushAnimation;
	}

	private void InitPushAnimation()
	{
		_uiTransition.PreInitPush();

		PushAnimation = _uiTransition.Push;
	}

	public override void Show(bool silent = false)
	{
		base.Show(silent);

		// Negated flags, so a toggle state of true means the option is off.
		_musicBtn.GetComponent<ButtonDoubleImageToggle>().SetState(!LocalData.Instance.MusicEnable);
		_soundBtn.GetComponent<ButtonDoubleImageToggle>().SetState(!LocalData.Instance.SoundEnable);
		_qualityBtn.GetComponent<ButtonImageToggle>().SetState(!LocalData.Instance.HighQuality);
	}

	public override void Hide()
	{	
		PopAnimation = _uiTransition.Pop;

		base.Hide();
	}

	private void OnSoundBtnClick()
	{
		// Sound and quality only change the stored flag here; music is the one toggle with an
		// immediate effect.
		LocalData.Instance.SoundEnable = !LocalData.Instance.SoundEnable;
		
		LocalData.Instance.Save();
	}

	private void OnMusicBtnClick()
	{
		LocalData.Instance.MusicEnable = !LocalData.Instance.MusicEnable;

		// Reads the flag after the flip: enabling plays the game theme at 0.8 and disabling stops
		// it.
		if (LocalData.Instance.MusicEnable)
		{
			Singleton<AudioManager>.Instance.PlayMusic("game_theme_3", null, 0.8f);
		}
		else
		{
			Singleton<AudioManager>.Instance.StopMusic("game_theme_3");
		}
		
		LocalData.Instance.Save();
	}

	private void OnQualityBtnClick()
	{
		LocalData.Instance.HighQuality = !LocalData.Instance.HighQuality;

		LocalData.Instance.Save();
	}
}
