/*
 * Shows a settings popup titled by the first load option. The back button closes it with the
 * transition's Pop animation, while the sound and music buttons only write a log line.
 */
using Game.UI;
using Garmerel.Utils;
using UnityEngine;
using UnityEngine.UI;
using Utils.Delegates.Shared;

public class SettingsPopup : Popup
{
    [SerializeField] private Text _title;
    [SerializeField] private LiteButton _backBtn;
    [SerializeField] private LiteButton _soundBtn;
    [SerializeField] private LiteButton _musicBtn;
    [SerializeField] private Transition _uiTransition;

    public override void Load(params object[] options)
    {
        base.Load();
        _title.text = (string)options[0];
        _backBtn.OnClick += OnBackBtnClick;
        _soundBtn.OnClick += OnSoundBtnClick;
        _musicBtn.OnClick += OnMusicBtnClick;

        _uiTransition.Initialize();
        PushAnimation = _uiTransition.Push;
    }

    private void OnBackBtnClick()
    {
        Debug.Log("OnBackBtnClick");
        // Assigned before Close is called, so the transition's Pop sequence is the one stored when
        // closing.
        PopAnimation = _uiTransition.Pop;
        Close();
    }

    private void OnSoundBtnClick()
    {
        Debug.Log("OnSoundBtnClick");
    }

    private void OnMusicBtnClick()
    {
        Debug.Log("OnMusicBtnClick");
    }
}
