/*
 * Shows a banner popup whose sprite is the first load option, and reports the first remote ad
 * entry to the master server as "view" on load and "click" on a banner tap. A tap also closes the
 * popup, sets the accelerometer state to 0 and opens that entry's URL. When the popup is
 * destroyed, the stored show time moves forward and local data is saved.
 */
using Game.Managers;
using Game.UI;
using Game.User;
using Garmerel.Utils;
using Garmerel.Native;
using Garmerel.Native.Crossplatform;
using Utils.Delegates.Shared;
using Game.Network.RuntimeData;
using UnityEngine.UI;
using UnityEngine;

public class AdPopup : Popup
{
    [SerializeField]
    private Image _bannerImage;

    [SerializeField]
    private LiteButton _bannerBtn;

    [SerializeField]
    private LiteButton _closeBtn;

    [SerializeField]
    private Transition _uiTransition;


    public override void Load(params object[] options)
    {
        base.Load();

        _bannerImage.sprite = (Sprite) options[0];

        _closeBtn.OnClick += OnCloseBtnClick;
        _bannerBtn.OnClick += OnBannerBtnClick;

        _uiTransition.Initialize();
        PushAnimation = _uiTransition.Push;

        // Only entry 0 is reported, and an empty ad list skips the report.
        if (RemoteMutableData.adData.response.ad.Length > 0)
        {
            Singleton<NetworkClientManager>.Instance.AdOnMasterServer(RemoteMutableData.adData.response.ad[0].id, "view");
        }
    }

    private void OnDestroy()
    {
        RefreshShowTime();
    }

    private void OnCloseBtnClick()
    {
        PopAnimation = _uiTransition.Pop;

        Close();
    }

    private void OnBannerBtnClick()
    {
        PopAnimation = _uiTransition.Pop;

        Close();

        if (RemoteMutableData.adData.response.ad.Length > 0)
        {
            DeviceInfo.SetAccelerometerState(0);

            Application.OpenURL(RemoteMutableData.adData.response.ad[0].url);

            Singleton<NetworkClientManager>.Instance.AdOnMasterServer(RemoteMutableData.adData.response.ad[0].id, "click");
        }
    }

    private void RefreshShowTime()
    {
        // Adds the remote hour count to the stored time, not to the current time: a stored 10:00
        // plus 24 hours becomes 10:00 on the next day.
        LocalData.Instance.AdPopupShowTime = LocalData.Instance.AdPopupShowTime.AddHours(RemoteMutableData.controlData.response.control.client.adPopupShowTime);
        LocalData.Instance.Save();
    }
}
