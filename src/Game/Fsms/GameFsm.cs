/*
 * Drives the startup flow: LoadScene connects to the lobby server, registers or authorizes on the
 * master server, then loads the game library and switches to MenuScene. The Menu and Game states
 * only start async Unity scene loads. LoadScene_OnUpdate polls connection and server progress each
 * tick, while OnAuthorizeResponse, subscribed only while LoadScene is active, sets the flags that
 * move that polling forward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Garmerel.FSM;
using Game.Managers;
using Game.Network;
using Game.Network.SerializableData;
using Game.User;
using Garmerel.Utils;

namespace Game.Fsms
{
    public class GameFsm : Fsm
    {
        public static string HOST_TRY = "dev1.game-server.example";
        public static string HOST_PROD = "web6.game-server.example";
        public const int PORT = 80;

        /// <summary>
        /// Guards LoadGameLibrary so it is sent once; only this flag is cleared on leaving
        /// LoadScene.
        /// </summary>
        private bool _isLoadingLibrary;

        /// <summary>
        /// True when a unique id is already stored locally, which skips the registration request.
        /// </summary>
        private bool _isRegisteredUser;
        private bool _isRegistringUser;

        /// <summary>
        /// _isAuthorizing stops duplicate authorize requests; _isAuthorizeComplete is set only by a
        /// non-redirect authorize response.
        /// </summary>
        private bool _isAuthorizing;
        private bool _isAuthorizeComplete;

        public GameFsm()
        {
        }

        #region LoadScene

        public void LoadScene_OnEnter()
        {
            Debug.Log("LoadScene_OnEnter");

            LocalData.Instance.Load();

            // Unsubscribed in LoadScene_OnExit, so authorize responses change this state only
            // while LoadScene is active.
            EventManager.OnAuthorizeResponse += OnAuthorizeResponse;

            _isRegisteredUser = !string.IsNullOrEmpty(Garmerel.Native.Crossplatform.SharedPrefs.UniqueId);

            NetworkClientManager.Instance.Initialize();
            NetworkClientManager.Instance.LobbyServer.Connect(HOST_PROD, PORT);
        }

        public void LoadScene_OnUpdate()
        {
            // Nothing advances until the master connection is up.
            if (!NetworkClientManager.Instance.IsMasterConnected)
            {
                return;
            }

            // Each branch issues its request once, because the flag set alongside it blocks it on
            // later ticks. While registration is in flight and not yet complete, no branch matches
            // and the state waits.
            if (!_isRegistringUser && !_isRegisteredUser)
            {
                NetworkClientManager.Instance.RegisterOnMasterServer();
                _isRegistringUser = true;
            }
            else if ((_isRegisteredUser && !_isAuthorizeComplete) ||
                     (NetworkClientManager.Instance.LobbyServer.IsRegisterComplete && !_isAuthorizeComplete))
            {
                if (!_isAuthorizing)
                {
                    NetworkClientManager.Instance.AuthorizeOnMasterServer();
                    _isAuthorizing = true;
                }
            }
            else if (_isAuthorizeComplete && !_isLoadingLibrary)
            {
                NetworkClientManager.Instance.LoadGameLibrary();
                _isLoadingLibrary = true;
            }
            else if (NetworkClientManager.Instance.LobbyServer.IsGameLibraryLoaded)
            {
                GameThreadManager.Instance.ChangeState("MenuScene", true);
            }
        }

        public void LoadScene_OnExit()
        {
            _isLoadingLibrary = false;

            EventManager.OnAuthorizeResponse -= OnAuthorizeResponse;
        }

        private void OnAuthorizeResponse(string data)
        {
            Debug.Log("OnAuthorizeResponse");
            var ra = JsonUtility.FromJson<MasterRedirectData<RedirectData>>(data);
            // A redirect counts as present whenever the parsed redirect differs from its default
            // value.
            if (!ra.redirect.Equals(default(RedirectData)))
            {
                Debug.Log("REDIRECT Game fsm");
                NetworkClientManager.Instance.pid = ra.redirect.pid;
                HOST_PROD = ra.redirect.host;
                // Clearing both flags makes the next LoadScene_OnUpdate send authorization again,
                // now with the redirect's pid.
                _isAuthorizeComplete = false;
                _isAuthorizing = false;
                return;
            }

            var response = JsonUtility.FromJson<MasterResponseData<AuthorizeResponse>>(data);
            LocalData.Instance.SessionAmount = response.response.user.sessionId;
            LocalData.Instance.SoftCurrency = response.response.user.currency.credits;
            LocalData.Instance.Rating = response.response.user.rating;
            LocalData.Instance.DailyQuestsAvailable = response.response.user.dailyQuests.quests.Length > 0;
            LocalData.Instance.NextQuestTime =
                response.response.user.dailyQuests.nextTime.JavaTimeStampToDateTime();
            LocalData.Instance.Skins = new List<int>(response.response.user.skins);
            // The first skin becomes current when it is the only one owned or no skin choice is
            // stored in PlayerPrefs.
            if (response.response.user.skins.Length == 1 ||
                !PlayerPrefs.HasKey("currentSkin"))
            {
                LocalData.Instance.CurrentSkin = response.response.user.skins[0];
            }

            // Marking completion after the session request lets the next update move on to loading
            // the library.
            NetworkClientManager.Instance.SessionOnMasterServer();
            _isAuthorizeComplete = true;
        }

        #endregion

        #region MenuScene

        public void MenuScene_OnEnter()
        {
            Debug.Log("MenuScene_OnEnter");
            SceneManager.LoadSceneAsync("Menu");
        }

        public void MenuScene_OnUpdate()
        {
        }

        public void MenuScene_OnExit()
        {
        }

        #endregion

        #region GameScene

        public void GameScene_OnEnter()
        {
            Debug.Log("GameScene_OnEnter");
            // Frees assets no longer referenced before the Game scene loads.
            Resources.UnloadUnusedAssets();
            SceneManager.LoadSceneAsync("Game");
        }

        #endregion
    }
}
