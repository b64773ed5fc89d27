/*
 * Manages the single TCP connection to the lobby server and routes its JSON responses. ExecuteApi
 * parses each response text several times into different shapes. First it checks for a redirect
 * while in the menu, then for an error, which opens a popup, and then it dispatches on requestId
 * to local handlers or to EventManager. The library response fills the static RemoteMutableData.
 * Register stores the platform id. Join keeps the join data and starts the game server connection.
 * A SocketException schedules a delayed reconnect to the production host. Update must be pumped
 * for any of this to run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using Game.Fsms;
using Game.Managers;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.UI;
using Game.User;
using Garmerel.Native.Crossplatform;
using Garmerel.Network;
using Garmerel.Utils;
using UnityEngine;
using Utils.Delegates.Shared;

namespace Game.Network
{
	public class LobbyServer
	{
		public VoidDelegate onConnect;

		public VoidDelegate onDisconnect;

		/// <summary>
		/// Set true when TryReconnect starts and cleared in OnConnected.
		/// </summary>
		public bool IsReconnecting;

		private readonly NetLobbyConnection _connection;

		private MasterResponseData<JoinResponse> _joinData;

		/// <summary>
		/// True only after a library response whose scene data is non-null.
		/// </summary>
		public bool IsGameLibraryLoaded
		{
			get;
			private set;
		}

		public bool IsRegisterComplete
		{
			get;
			private set;
		}

		/// <summary>
		/// Holds the most recent join response, even one with an empty hostname.
		/// </summary>
		public MasterResponseData<JoinResponse> JoinData
		{
			get
			{
				return _joinData;
			}
		}

		public LobbyServer()
		{
			_connection = new NetLobbyConnection(ProtocolType.Tcp);
			_connection.LittleEndian = false;
			_connection.OnConnect += OnConnected;
			_connection.OnDisconnect += OnDisconnected;
			_connection.OnError += OnError;
			_connection.OnPacket += OnReceived;
		}

		public void Update()
		{
			_connection.InvokeEvents();
		}

		private void OnConnected()
		{
			Debug.Log("Lobby OnConnected.");
			if (onConnect != null)
			{
				onConnect();
			}
			IsReconnecting = false;
			// Hides splash 800, which Connect shows, and also splash 802.
			Singleton<SplashPanelManager>.Instance.HideImmediately(800);
			Singleton<SplashPanelManager>.Instance.HideImmediately(802);
		}

		private void OnDisconnected()
		{
			Debug.Log("Lobby. OnDisconnected.");
			if (onDisconnect != null)
			{
				onDisconnect();
			}
			// Returns to the menu only when the previous state was the game scene. Otherwise the
			// state is left as it is.
			if (Singleton<GameThreadManager>.Instance.PrevState == "GameScene")
			{
				Singleton<GameThreadManager>.Instance.ChangeState("MenuScene", true);
			}
		}

		private void OnError(Exception exception)
		{
			Debug.Log("Handle lobby server exception : " + exception);
			// Only socket errors lead to a reconnect. Any other exception is just logged.
			if (exception is SocketException)
			{
				Debug.Log("Handle unknown host exception");
				Singleton<GameThreadManager>.Instance.StartCoroutine(TryReconnect());
			}
		}

		private void OnReceived(NetPacket packet)
		{
			ExecuteApi(packet);
			// The packet is released after ExecuteApi returns. Handlers receive the JSON string
			// copied out of it, so they do not depend on the packet.
			NetPool.Instance.ReleasePacket(packet);
		}

		private IEnumerator TryReconnect()
		{
			IsReconnecting = true;
			// The delay comes from the control data that the library response stores, so that
			// response must have been handled before a reconnect can start.
			yield return new WaitForSeconds((float)RemoteMutableData.controlData.response.control.client.lobbyReconnectTime);
			Debug.LogFormat("Lobby server reconnect Host {0} Port {1}", GameFsm.HOST_PROD, 80);
			// A reconnect always targets GameFsm.HOST_PROD on port 80, whatever host and port
			// Connect was given earlier. HOST_PROD may have been replaced by a redirect.
			_connection.Connect(GameFsm.HOST_PROD, 80);
		}

		public void Connect(string host, int port)
		{
			Singleton<SplashPanelManager>.Instance.ShowInfinitely(800, RemoteMutableData.localeData.response.locale.lobbyServerLoader);
			Debug.LogFormat("Lobby. Connect. Host : {0} , Port : {1}", host, port);
			_connection.Connect(host, port);
		}

		public void Send(NetPacket packet)
		{
			_connection.Send(packet);
		}

		public void Disconnect()
		{
			Debug.Log("Lobby. Disonnect.");
			_connection.Disconnect();
		}

		private void HandleRegisterResponse(string json)
		{
			MasterResponseData<RegisterResponse> masterResponseData = JsonUtility.FromJson<MasterResponseData<RegisterResponse>>(json);
			// Registration counts as complete only if a non-empty platform id came back. That id
			// is then saved to persistent storage and reported.
			if (!string.IsNullOrEmpty(masterResponseData.response.platformId))
			{
				SharedPrefs.UniqueId = masterResponseData.response.platformId;
				SharedPrefs.Save("/Garmerel", "Neon_100.id", SharedPrefs.UniqueId);
				Singleton<AppsFlyerManager>.Instance.SendUniqueIdGenerated();
				IsRegisterComplete = true;
			}
		}

		private void HandleJoinResponse(string json)
		{
			_joinData = JsonUtility.FromJson<MasterResponseData<JoinResponse>>(json);
			if (!string.IsNullOrEmpty(_joinData.response.hostname))
			{
				// The lifetime is the default DateTime plus the remaining seconds. For example, a
				// timeleft of 90 gives 00:01:30 on the first day, so the value holds a duration
				// rather than a real date.
				LocalData.Instance.ArenaLifeTime = default(DateTime);
				LocalData.Instance.ArenaLifeTime = LocalData.Instance.ArenaLifeTime.AddSeconds(_joinData.response.timeleft);
				// The game server host is the returned hostname with a fixed domain suffix added,
				// on port 80.
				Singleton<NetworkClientManager>.Instance.GameServer.Connect(_joinData.response.hostname + ".game-hosts.example", 80);
			}
			else if (json.Contains("error"))
			{
			}
		}

		private void HandleConnectResponse(string json)
		{
		}

		private void HandleLibraryResponse(string json)
		{
			// The same JSON is read into eight response types. JsonUtility fills only the fields
			// each type declares and ignores the rest.
			RemoteMutableData.sceneData = JsonUtility.FromJson<MasterResponseData<SceneResponse>>(json);
			if (RemoteMutableData.sceneData.response.scene != null)
			{
				IsGameLibraryLoaded = true;
			}
			RemoteMutableData.controlData = JsonUtility.FromJson<MasterResponseData<ControlResponse>>(json);
			RemoteMutableData.skinData = JsonUtility.FromJson<MasterResponseData<SkinResponse>>(json);
			RemoteMutableData.currencyData = JsonUtility.FromJson<MasterResponseData<CurrencyResponse>>(json);
			RemoteMutableData.bankData = JsonUtility.FromJson<MasterResponseData<BankResponse>>(json);
			RemoteMutableData.marketData = JsonUtility.FromJson<MasterResponseData<MarketResponse>>(json);
			RemoteMutableData.localeData = JsonUtility.FromJson<MasterResponseData<LocaleResponse>>(json);
			RemoteMutableData.adData = JsonUtility.FromJson<MasterResponseData<AdResponse>>(json);
			// The purchaser is initialized from the bank list that was just parsed.
			Singleton<PurchaserManager>.Instance.Init(RemoteMutableData.bankData.response.bank);
		}

		private void HandleSessionResponse(string json)
		{
		}

		private void ExecuteApi(NetPacket packet)
		{
			string text = packet.ReadString(0);
			Debug.Log("<---- " + text);
			MasterRedirectData<RedirectData> masterRedirectData = JsonUtility.FromJson<MasterRedirectData<RedirectData>>(text);
			// Redirects are acted on only in the menu scene. In any other state a redirect
			// response falls through to the error check and the normal dispatch.
			if (Singleton<GameThreadManager>.Instance.CurrentState == "MenuScene" && !masterRedirectData.redirect.Equals(default(RedirectData)))
			{
				Debug.Log("REDIRECT Lobby server");
				Singleton<NetworkClientManager>.Instance.pid = masterRedirectData.redirect.pid;
				GameFsm.HOST_PROD = masterRedirectData.redirect.host;
				// This gets the call that resends the same request and queues it on
				// OnLobbyConnectEnd. The reconnect to the new host is not started here.
				Action apiCall = Singleton<NetworkClientManager>.Instance.API((EServerApi)masterRedirectData.requestId);
				Singleton<NetworkClientManager>.Instance.OnLobbyConnectEnd += delegate
				{
					apiCall();
				};
			}
			else
			{
				MasterErrorData<ErrorResponse> masterErrorData = JsonUtility.FromJson<MasterErrorData<ErrorResponse>>(text);
				// An error shows a popup, but the response is still dispatched by its requestId
				// afterwards.
				if (!masterErrorData.error.Equals(default(ErrorResponse)))
				{
					AlertPopup alertPopup = (AlertPopup)Singleton<UIManager>.Instance.Init("AlertPopup", "Canvas");
					string title = "Error";
					string message = string.Empty;
					EServerApi requestId = (EServerApi)masterErrorData.requestId;
					if (requestId == EServerApi.Join)
					{
						message = RemoteMutableData.localeData.response.locale.joinToGameError;
						title = RemoteMutableData.localeData.response.locale.errorPopupTitle;
					}
					alertPopup.Load(title, message);
					Singleton<UIManager>.Instance.PopupNavigationController.Push(alertPopup, true);
				}
				MasterCommonData masterCommonData = JsonUtility.FromJson<MasterCommonData>(text);
				int requestId2 = masterCommonData.requestId;
				switch ((EServerApi)masterCommonData.requestId)
				{
				case EServerApi.Unknown:
					break;
				case EServerApi.Register:
					HandleRegisterResponse(text);
					break;
				case EServerApi.Authorize:
					Singleton<EventManager>.Instance.CallOnAuthorizeHandler(text);
					break;
				case EServerApi.Join:
					HandleJoinResponse(text);
					break;
				case EServerApi.Connect:
					HandleConnectResponse(text);
					break;
				case EServerApi.Library:
					HandleLibraryResponse(text);
					break;
				case EServerApi.Purchase:
					Singleton<EventManager>.Instance.CallOnPurchaseHandler(text);
					break;
				case EServerApi.MarketBuy:
					Singleton<EventManager>.Instance.CallOnMarketBuyHandler(text);
					break;
				case EServerApi.Session:
					HandleSessionResponse(text);
					break;
				case EServerApi.Stats:
					Singleton<EventManager>.Instance.CallStatsHandler(text);
					break;
				case EServerApi.TopHundred:
					Singleton<EventManager>.Instance.CallTopHundredHandler(text);
					break;
				case EServerApi.DailyQuestComplete:
					Singleton<EventManager>.Instance.CallDailyQuestCompleteHandler(text);
					break;
				case EServerApi.Ad:
					break;
				case EServerApi.TutorialComplete:
					Singleton<EventManager>.Instance.CallTutorialCompleteHandler(text);
					break;
				}
				// Hides the splash whose id equals the response's requestId, including for Unknown
				// and Ad responses, which have no handler.
				Singleton<SplashPanelManager>.Instance.HideImmediately(requestId2);
			}
		}
	}
}
