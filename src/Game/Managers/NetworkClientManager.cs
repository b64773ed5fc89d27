/*
 * Holds the two server connections and drives them. Initialize creates the lobby and game server
 * clients and wires their connect and disconnect callbacks, and from then on Update pumps both
 * each frame. Lobby requests are built with LobbyRequestBuilder, tagged with their EServerApi id
 * and sent through SendToLobby. Request methods that take arguments store them, so API can return
 * a sender that repeats the same request. A lost lobby connection is retried after the remote
 * delay, and a game server connection switches the game to the game scene.
 */
using System;
using System.Collections;
using Game.Fsms;
using Game.Network;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.User;
using Garmerel.Native.Crossplatform;
using Garmerel.Utils;
using UnityEngine;
using Utils.Delegates.Shared;

namespace Game.Managers
{
    /// <summary>
    /// Owns the lobby and game server connections, pumps their events every frame and builds every
    /// lobby request. Requests with a loader caption show the loading overlay under their request
    /// id; the reply hides it.
    /// </summary>
    public class NetworkClientManager : Singleton<NetworkClientManager>
    {
        /// <summary>
        /// Process id sent with the register, authorize, stats, top-hundred and join requests. The
        /// game server connect uses the pid from the join reply instead.
        /// </summary>
        public int pid;
        public string exitReason = string.Empty;
        public bool isExitByDisconnect;

        /// <summary>
        /// Raised once when the lobby connection is next established; the handlers are then
        /// dropped.
        /// </summary>
        public event VoidDelegate OnLobbyConnectEnd;

        /// <summary>
        /// Set by the game server callbacks. ConnectToGameServer reads it to decide whether to show
        /// the overlay.
        /// </summary>
        private bool _isGameServerConnected;
        /// <summary>
        /// Arguments of the last purchase, market buy and ad requests, kept so API can resend them.
        /// </summary>
        private string _bankId, _sku, _purchaseToken, _marketId, _adAction;
        private int _adId;

        public LobbyServer LobbyServer { get; private set; }

        public GameServer GameServer { get; private set; }

        public bool IsMasterConnected { get; private set; }

        private static LocaleLibItem Locale
        {
            get { return RemoteMutableData.localeData.response.locale; }
        }

        public void Initialize()
        {
            // Must run before anything else here. Until it does, Update returns early, and any
            // request would dereference a null server.
            LobbyServer = new LobbyServer();
            GameServer = new GameServer();
            LobbyServer.onConnect = OnLobbyConnected;
            LobbyServer.onDisconnect = OnLobbyDisconnected;
            GameServer.onConnect = OnGameServerConnected;
            GameServer.onDisconnect = OnGameServerDisconnected;
        }

        private void Update()
        {
            if (LobbyServer == null)
            {
                return;
            }
            LobbyServer.Update();
            GameServer.Update();
        }

        #region Connection events

        private void OnLobbyConnected()
        {
            IsMasterConnected = true;
            // The handlers are copied and the event is cleared before invoking. A handler that
            // subscribes again therefore waits for the next connection instead of firing now, and
            // each subscription fires once.
            VoidDelegate onConnectEnd = OnLobbyConnectEnd;
            OnLobbyConnectEnd = null;
            onConnectEnd?.Invoke();
        }

        private void OnLobbyDisconnected()
        {
            IsMasterConnected = false;
            // Each disconnect starts a new reconnect coroutine on this component. Destroying or
            // deactivating the component cancels the pending reconnect.
            StartCoroutine(ReconnectLobby());
        }

        /// <summary>
        /// Connects again to the lobby host, which a redirect may have changed, after the remote
        /// reconnect delay.
        /// </summary>
        private IEnumerator ReconnectLobby()
        {
            // The flag is raised before the delay and is not cleared in this class.
            LobbyServer.IsReconnecting = true;
            yield return new WaitForSeconds(RemoteMutableData.controlData.response.control.client.lobbyReconnectTime);
            LobbyServer.Connect(GameFsm.HOST_PROD, GameFsm.PORT);
        }

        private void OnGameServerConnected()
        {
            _isGameServerConnected = true;
            // Forced, so GAME_SCENE is entered again and its enter handler reruns even when the
            // game is already in that state, for example on a second game server connection.
            Singleton<GameThreadManager>.Instance.ChangeState(Garmerel.Const.GameFsmState.GAME_SCENE, true);
        }

        private void OnGameServerDisconnected()
        {
            _isGameServerConnected = false;
        }

        #endregion

        #region Requests

        /// <summary>
        /// The sender of a request id, used to send a redirected request again.
        /// </summary>
        public Action API(EServerApi api)
        {
            // The fields are copied into locals now. The returned sender then repeats the request
            // as it stood at this call, even if a later request overwrites the fields.
            string bankId = _bankId, sku = _sku, purchaseToken = _purchaseToken, marketId = _marketId, adAction = _adAction;
            int adId = _adId;
            switch (api)
            {
                case EServerApi.Register: return RegisterOnMasterServer;
                case EServerApi.Authorize: return AuthorizeOnMasterServer;
                case EServerApi.Join: return JoinToGameServer;
                case EServerApi.Connect: return ConnectToGameServer;
                case EServerApi.Library: return LoadGameLibrary;
                case EServerApi.Purchase: return () => ReportPurchase(bankId, sku, purchaseToken);
                case EServerApi.MarketBuy: return () => ReportMarketBuy(marketId);
                case EServerApi.Session: return SessionOnMasterServer;
                case EServerApi.Stats: return StatsOnMasterServer;
                case EServerApi.DailyQuestComplete: return ReportDailyQuestComplete;
                case EServerApi.TopHundred: return TopHundredOnMasterServer;
                case EServerApi.Ad: return () => AdOnMasterServer(adId, adAction);
                case EServerApi.TutorialComplete: return ReportTutorialComplete;
                // Unknown ids get a no-op sender instead of null, so callers can invoke the result
                // without a check.
                default: return delegate { };
            }
        }

        public void RegisterOnMasterServer()
        {
            SendToLobby(EServerApi.Register, new LobbyRequestBuilder().SetProcessId(pid), Locale.registerLoader);
        }

        public void AuthorizeOnMasterServer()
        {
            SendToLobby(EServerApi.Authorize, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId).SetProcessId(pid)
                .SetDebugBuildFlag(Debug.isDebugBuild), Locale.authorizeLoader);
        }

        public void SessionOnMasterServer()
        {
            SendToLobby(EServerApi.Session, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId)
                .SetAnalyticsInfo(DeviceInfo.SystemLanguage, SystemInfo.deviceModel, SystemInfo.operatingSystem,
                    Screen.width + "x" + Screen.height, DeviceInfo.BundleVersion));
        }

        public void LoadGameLibrary()
        {
            SendToLobby(EServerApi.Library, new LobbyRequestBuilder(), Locale.libraryLoader);
        }

        public void StatsOnMasterServer()
        {
            SendToLobby(EServerApi.Stats, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId).SetProcessId(pid), Locale.statsLoader);
        }

        public void TopHundredOnMasterServer()
        {
            SendToLobby(EServerApi.TopHundred, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId).SetProcessId(pid));
        }

        public void JoinToGameServer()
        {
            Color32 color = LocalData.Instance.SkinColor;
            // Packs the skin colour as 0xRRGGBB from its 0-255 bytes. The default Color.red gives
            // r=255, g=0 and b=0, so rgb = 255 << 16 = 16711680.
            uint rgb = (uint)(color.r << 16 | color.g << 8 | color.b);
            SendToLobby(EServerApi.Join, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId).SetProcessId(pid)
                .SetPlayerInfo(LocalData.Instance.Nickname, LocalData.Instance.CurrentSkin, rgb), Locale.joinToGameLoader);
        }

        /// <summary>
        /// Sent to the game server, with the pid of the join reply; the game server's first packet
        /// answers it.
        /// </summary>
        public void ConnectToGameServer()
        {
            // The overlay is shown only when a game server connection is already up. It is keyed
            // by the Connect id, the same way the lobby loaders are keyed by their ids.
            if (_isGameServerConnected)
            {
                Singleton<SplashPanelManager>.Instance.ShowInfinitely((int)EServerApi.Connect, Locale.connectLoader);
            }
            // Needs a prior join reply, because the pid is read from LobbyServer.JoinData and cast
            // to int.
            GameServer.Send(new LobbyRequestBuilder().API(EServerApi.Connect).WithPlatformId(SharedPrefs.UniqueId)
                .SetProcessId((int)LobbyServer.JoinData.response.pid).ConvertToNetPacket());
        }

        public void ReportDailyQuestComplete()
        {
            SendToLobby(EServerApi.DailyQuestComplete, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId));
        }

        public void ReportTutorialComplete()
        {
            SendToLobby(EServerApi.TutorialComplete, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId));
        }

        public void ReportMarketBuy(string marketId)
        {
            // Stored before sending, so API(EServerApi.MarketBuy) can repeat this request.
            _marketId = marketId;
            SendToLobby(EServerApi.MarketBuy, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId).ReportMarketInfo(marketId));
        }

        public void ReportPurchase(string bankId, string sku, string purchaseToken)
        {
            _bankId = bankId;
            _sku = sku;
            _purchaseToken = purchaseToken;
            SendToLobby(EServerApi.Purchase, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId)
                .ReportBankInfo(bankId, sku, purchaseToken), Locale.purchaseLoader);
        }

        public void AdOnMasterServer(int adId, string action)
        {
            // Both ad arguments are stored, so API can resend with the same id and action.
            _adId = adId;
            _adAction = action;
            SendToLobby(EServerApi.Ad, new LobbyRequestBuilder().WithPlatformId(SharedPrefs.UniqueId).SetAdInfo(adId, action));
        }

        /// <summary>
        /// The overlay is shown only while the lobby is connected: a request sent without a
        /// connection is dropped and no reply would hide it.
        /// </summary>
        private void SendToLobby(EServerApi api, LobbyRequestBuilder request, string loaderCaption)
        {
            if (IsMasterConnected)
            {
                Singleton<SplashPanelManager>.Instance.ShowInfinitely((int)api, loaderCaption);
            }
            SendToLobby(api, request);
        }

        private void SendToLobby(EServerApi api, LobbyRequestBuilder request)
        {
            // The API id is set after the caller's builder steps. The builder is then turned into
            // one packet for the lobby connection.
            LobbyServer.Send(request.API(api).ConvertToNetPacket());
        }

        #endregion
    }
}
