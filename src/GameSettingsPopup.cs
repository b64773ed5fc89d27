/*
 * Shows in-match settings. The sound, music and quality buttons each flip one LocalData flag and
 * save it. Back closes the popup, and exit closes it and then leaves the level's session. On load
 * each toggle is set from the negated stored flag, so a toggle state of true means the option is
 * off. Music also starts or stops the game theme at once, and quality switches the level's bloom
 * to match the new flag.
 */
using Game.Managers;
using Game.UI;
using Utils.Delegates.Shared;
using UnityEngine.UI;
using UnityEngine;
using Game.Match;
using Garmerel.Utils;
using Game.User;

public class GameSettingsPopup : Popup
{
    [SerializeField]
    private Text _title;
	
	[SerializeField]
	private LiteButton _backBtn;
	
	[SerializeField]
    private LiteButton _soundBtn;

    [SerializeField]
    private LiteButton _musicBtn;

    [SerializeField]
    private LiteButton _qualityBtn;
	
	[SerializeField]
	private LiteButton _exitBtn;

    [SerializeField]
    private Transition _uiTransition;
	

    public override void Load(params object[] options)
    {
        base.Load();
		
		_backBtn.OnClick += OnBackBtnClick;
        _soundBtn.OnClick += OnSoundBtnClick;
        _musicBtn.OnClick += OnMusicBtnClick;
        _qualityBtn.OnClick += OnQualityBtnClick;
		_exitBtn.OnClick += OnExitBtnClick;
        
        _uiTransition.PreInitPush();
        PushAnimation = _uiTransition.Push;

        // Negated on purpose: with music enabled the toggle gets false.
        _musicBtn.GetComponent<ButtonDoubleImageToggle>().SetState(!LocalData.Instance.MusicEnable);
        _soundBtn.GetComponent<ButtonDoubleImageToggle>().SetState(!LocalData.Instance.SoundEnable);
        _qualityBtn.GetComponent<ButtonImageToggle>().SetState(!LocalData.Instance.HighQuality);
    }

    private void OnExitBtnClick()
    {
        Debug.Log("OnExitBtnClick");

		PopAnimation = _uiTransition.Pop;
		Close();
		
		FastSingleton<GMatch>.Instance.levelController.LeaveSession();
    }

    private void OnSoundBtnClick()
    {
        LocalData.Instance.SoundEnable = !LocalData.Instance.SoundEnable;
        // Sound only changes the stored flag and makes no immediate audio call.
        LocalData.Instance.Save();
    }

    private void OnMusicBtnClick()
    {
        LocalData.Instance.MusicEnable = !LocalData.Instance.MusicEnable;

        // Reads the flag after the flip, so turning music on plays the theme and turning it off
        // stops the same theme.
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
	
	private void OnBackBtnClick()
    {
        Debug.Log("OnPlayBtnClick");
        PopAnimation = _uiTransition.Pop;
        Close();
    }
	
	private void OnQualityBtnClick()
	{
		LocalData.Instance.HighQuality = !LocalData.Instance.HighQuality;
		
        // Bloom follows the new flag, so switching to high quality turns bloom on at once.
        FastSingleton<GMatch>.Instance.levelController.bloom.enabled = LocalData.Instance.HighQuality;
        FastSingleton<GMatch>.Instance.levelController.bloom.enabled = LocalData.Instance.HighQuality;
		
		LocalData.Instance.Save();
	}

    public void ForceClose()
    {
        PopAnimation = _uiTransition.Pop;
        Close();
    }
}
