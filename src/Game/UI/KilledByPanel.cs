/*
 * Fills the screen shown after the player is eliminated, and each stats response refreshes it.
 * That screen holds the last game's mass and kills and the killer's nickname, rating and skin
 * icon. Its three buttons pop this panel off the navigation stack, open quests through the scene's
 * UIMenuController, or join a game server again. The leaderboard position is read from LocalData
 * each time the panel is shown, just before its push animation runs.
 */
using Game.Managers;
using Game.Network.SerializableData;
using Game.User;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class KilledByPanel : Panel
    {
        [SerializeField] private LiteButton _playBtn;
        [SerializeField] private LiteButton _questBtn;
        [SerializeField] private LiteButton _exitBtn;

        [SerializeField] private Text _leaderboardPosLabel;
        [SerializeField] private Text _massLabel;
        [SerializeField] private Text _killsLabel;
        [SerializeField] private Image _enemySkinIcon;
        [SerializeField] private Text _enemyNicknameLabel;
        [SerializeField] private Text _enemyRatingLabel;

        #region PanelAnimation
        [SerializeField] private Transition _uiTransition;
        #endregion

		/// <summary>
		/// Skin sprites are looked up by object name, so each must be named "ball" followed by the
		/// skin id, such as ball3 for skin 3.
		/// </summary>
		[Header("Items images")]
		[SerializeField] private Sprite[] _ballImages;

		private UIMenuController _uiMenuController;

        protected override void OnLoad(params object[] options)
        {
            base.OnLoad(options);
			// Found once at load by searching the scene; the quest button depends on a
			// UIMenuController being present.
			_uiMenuController = FindObjectOfType<UIMenuController>();
			EventManager.OnStatsResponse += OnStatsResponse;

			_exitBtn.OnClick += OnExitBtnClick;
			_questBtn.OnClick += OnQuestBtnClick;
			_playBtn.OnClick += OnPlayBtnClick;

			#region PanelAnimation
			_uiTransition.Initialize();
			OnShow += InitPushAnimation;
			#endregion
		}

        /// <summary>
        /// Undoes every subscription made in OnLoad so no event reaches this panel after it is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            EventManager.OnStatsResponse -= OnStatsResponse;

			_exitBtn.OnClick -= OnExitBtnClick;
			_questBtn.OnClick -= OnQuestBtnClick;
			_playBtn.OnClick -= OnPlayBtnClick;
        }

		private void OnExitBtnClick()
		{
			Root.NavigationController.Pop();
		}

		private void OnQuestBtnClick()
		{
			_uiMenuController.OpenQuests();
		}

		private void OnPlayBtnClick()
		{
			NetworkClientManager.Instance.JoinToGameServer();
		}

		#region PanelAnimation
		private void InitPushAnimation()
		{
			// Inject the function that we will need first and basic for creating animation
			_uiTransition.PreInitPush();
			PushAnimation = _uiTransition.Push;
			// Set on every show, so a position written to LocalData after load is still displayed.
			_leaderboardPosLabel.text = LocalData.Instance.LastGameLeaderboardPosition.ToString();
		}

		public override void Hide()
		{
			// Add the function that we will need at popping for animation
			PopAnimation = _uiTransition.Pop;
			base.Hide();
		}
		#endregion

		/// <summary>
		/// Expects JSON wrapping a StatsResponse; every label is overwritten from lastGame, and
		/// killedBy must be present for the enemy fields.
		/// </summary>
		private void OnStatsResponse(string data)
		{
			var response = JsonUtility.FromJson<MasterResponseData<StatsResponse>>(data);

			// Mass is scaled by 100 and rounded for display, e.g. 0.347 shows as 35.
			_massLabel.text = Mathf.RoundToInt(response.response.lastGame.gainedmass*100).ToString();
			_killsLabel.text = response.response.lastGame.kills.ToString();
			_enemyNicknameLabel.text = response.response.lastGame.killedBy.nickname;
			_enemyRatingLabel.text = Mathf.RoundToInt(response.response.lastGame.killedBy.meta.rating).ToString();
			_enemySkinIcon.sprite = GetImageBySkinId(response.response.lastGame.killedBy.skin);
		}

		/// <summary>
		/// Linear search by sprite name; with no match it returns null and the icon's sprite is
		/// cleared.
		/// </summary>
		private Sprite GetImageBySkinId(int id)
		{
			Sprite temp = null;
			for (var i = 0; i < _ballImages.Length; i++) {
				if (_ballImages[i].name == "ball" + id) {
					temp = _ballImages[i];
					break;
				}
			}
			return temp;
		}
    }
}
