/*
 * Shows a rating prompt titled by the first load option and offering three buttons. Each button
 * assigns the transition's Pop as the closing animation before calling Close. Whenever the popup
 * is destroyed, the next allowed show time moves forward by a remotely configured number of hours.
 */
using Game.UI;
using UnityEngine;
using UnityEngine.UI;
using Game.Network;
using RuntimeData = Game.Network.RuntimeData;
using Utils.Delegates.Shared;
using Game.User;

public class RatePopup : Popup
{
    [SerializeField] private Text _title;
    [SerializeField] private LiteButton _cancelBtn;
    [SerializeField] private LiteButton _vkGroupBtn;
    [SerializeField] private LiteButton _marketBtn;
    [SerializeField] private Transition _uiTransition;

    public override void Load(params object[] options)
    {
        base.Load();
        // An empty options array or a non-string first element throws here.
        _title.text = (string)options[0];
		_cancelBtn.OnClick += OnCancelBtnClick;
		_vkGroupBtn.OnClick += OnVkGroupBtnClick;
		_marketBtn.OnClick += OnMarketBtnClick;

        _uiTransition.Initialize();
        // Initialize runs first, so the transition has captured its targets before Push is taken.
        PushAnimation = _uiTransition.Push;
    }

    private void OnDestroy()
    {
        RefreshShowTime();
    }
  
    private void OnCancelBtnClick()
    {
        PopAnimation = _uiTransition.Pop;
        Close();
    }

    private void OnVkGroupBtnClick()
    {
        Debug.Log("OnVkGroupBtnClick");
        Application.OpenURL(RuntimeData.RemoteMutableData.controlData.response.control.client.vkGroupLink);
        PopAnimation = _uiTransition.Pop;
        Close();
    }

    private void OnMarketBtnClick()
    {
        Debug.Log("OnMarketBtnClick");
        Application.OpenURL("market://details?id=com.garmerel.neon");
        PopAnimation = _uiTransition.Pop;
        Close();
    }

    private void RefreshShowTime()
    {
        LocalData localData = LocalData.Instance;
        // Adds to the stored time, not the current time: a stored noon plus a value of 24 gives
        // noon the next day.
        localData.RatePopupShowTime = localData.RatePopupShowTime.AddHours(RuntimeData.RemoteMutableData.controlData.response.control.client.ratePopupShowTime);
        localData.Save();
    }
}
