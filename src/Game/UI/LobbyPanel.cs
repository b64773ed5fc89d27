/*
 * Runs the lobby screen. On load it fills the nickname field from saved local data, hooks handlers
 * to four buttons and to the daily-quests event, and creates and loads the market and quest panels
 * with this panel as their root. OnClose removes those handlers again. The show and hide
 * animations come from one transition object: each show prepares a push, and each hide assigns the
 * pop. The play button either stores the nickname and joins a game server or, if the field is
 * empty, bounces the placeholder text.
 */
using Game.Managers;
using Game.User;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Purchasing;

namespace Game.UI
{
    public class LobbyPanel : Panel
    {
        [SerializeField] private InputField _nicknameInput = null;
        [SerializeField] private Text _nicknamePlaceholder = null;
        [SerializeField] private Color _nicknameHintColor = default;
        [SerializeField] private LiteButton _marketBtn = null;
        [SerializeField] private LiteButton _statsBtn = null;
        [SerializeField] private LiteButton _questBtn = null;
        [SerializeField] private Image _questImg = null;
        [SerializeField] private Sprite _questLockSprite = null;
        [SerializeField] private Image _questNotificationImg = null;
        [SerializeField] private LiteButton _playBtn = null;
        [SerializeField] private Transition _uiTransition = null;

        private UIMenuController _uiMenuController;
        private Panel _questPanel;
        private Panel _marketPanel;

        protected override void OnLoad(params object[] options)
        {
            base.OnLoad(options);

            _uiMenuController = FindObjectOfType<UIMenuController>();

            _nicknameInput.text = LocalData.Instance.Nickname;

            EventManager.OnDailyQuestsFlagChanged += OnDailyQuestsFlagChanged;
            // Raising the event right after subscribing sends the currently stored flag to every
            // listener, including this panel, without waiting for a change.
            EventManager.Instance.CallOnDailyQuestsFlagChanged(LocalData.Instance.DailyQuestsAvailable);

            _marketBtn.OnClick += OnMarketPlayBtnClick;
            _statsBtn.OnClick += OnStatsBtnClick;
            _questBtn.OnClick += OnQuestBtnClick;
            _playBtn.OnClick += OnPlayBtnClick;

            _uiTransition.Initialize();

            // The push is prepared on every show, not once at load, so PreInitPush runs before
            // each push animation.
            OnShow += InitPushAnimation;

            _marketPanel = UIManager.Instance.Init("MarketPanel", "Canvas") as Panel;
            // Both child panels set the navigation bar to the same items whenever they are shown.
            _marketPanel.OnShow += () => { NavigationController.navigationBar.SetAvailableItems(1, 2, 3, 4, 5, 6); };
            // Root points back to this lobby and is assigned before Load runs.
            _marketPanel.Root = this;
            _marketPanel.Load();

            _questPanel = UIManager.Instance.Init("QuestPanel", "Canvas") as Panel;
            _questPanel.OnShow += () => { NavigationController.navigationBar.SetAvailableItems(1, 2, 3, 4, 5, 6); };
            _questPanel.Root = this;
            _questPanel.Load();

        }

        /// <summary>
        /// Removing the handler from the static event keeps a closed panel from still receiving it.
        /// </summary>
        protected override void OnClose()
        {
            base.OnClose();

            EventManager.OnDailyQuestsFlagChanged -= OnDailyQuestsFlagChanged;

            _marketBtn.OnClick -= OnMarketPlayBtnClick;
            _statsBtn.OnClick -= OnStatsBtnClick;
            _questBtn.OnClick -= OnQuestBtnClick;
            _playBtn.OnClick -= OnPlayBtnClick;
        }

        private void InitPushAnimation()
        {
            _uiTransition.PreInitPush();
            PushAnimation = _uiTransition.Push;
        }

        public override void Hide()
        {
            // The pop is assigned just before base.Hide so that the hide uses the transition.
            PopAnimation = _uiTransition.Pop;
            base.Hide();
        }

        #region UI EVENT LISTENERS

        private void OnMarketPlayBtnClick()
        {
            NavigationController.Push(_marketPanel, true);
            _uiMenuController.RotateUi(true);
        }

        private void OnStatsBtnClick()
        {
            _uiMenuController.OpenStatistic();
        }

        private void OnQuestBtnClick()
        {
            OpenQuestPanel();
        }

        public void OpenQuestPanel()
        {
            // Master-server stats are requested before the quest panel opens. The quest button and
            // any outside caller share this path.
            NetworkClientManager.Instance.StatsOnMasterServer();
            NavigationController.Push(_questPanel, true);
            _uiMenuController.RotateUi(true);
        }

        private void OnPlayBtnClick()
        {
            // Only a non-empty name is saved, to LocalData and to PlayerPrefs under "nickname",
            // before the game server join.
            if (!string.IsNullOrEmpty(_nicknameInput.text))
            {
                LocalData.Instance.Nickname = _nicknameInput.text;

                PlayerPrefs.SetString("nickname", _nicknameInput.text);
                LocalData.Instance.Save();

                NetworkClientManager.Instance.JoinToGameServer();
            }
            else
            {
                // The placeholder tints to the hint color over 0.05s, then scales to 1.4, 0.8, 1.2
                // and 1.0 at 0.13s each. The bounce takes 0.05 + 4 × 0.13 = 0.57s in total and
                // ends at normal size.
                var dt   = 0.13f;
                var seq  = DOTween.Sequence();
                seq.Append(_nicknamePlaceholder.DOColor(_nicknameHintColor, 0.05f));
                seq.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(1.40f, 1.40f, 1.40f), dt));
                seq.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(0.80f, 0.80f, 0.80f), dt));
                seq.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(1.20f, 1.20f, 1.20f), dt));
                seq.Append(_nicknamePlaceholder.transform.DOScale(new Vector3(1.00f, 1.00f, 1.00f), dt));
                seq.Play();
            }
        }

        #endregion

        #region EVENT MANAGER LISTENERS

        private void OnDailyQuestsFlagChanged(bool flag)
        {
        }

        #endregion
    }
}
