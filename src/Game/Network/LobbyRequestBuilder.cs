/*
 * A fluent builder for lobby requests. Each setter stores its values and returns the same builder,
 * so calls can be chained, and any field left unset keeps its default. The result goes one of two
 * ways. An implicit conversion makes a LobbyRequest, dropping the analytics fields.
 * ConvertToNetPacket instead picks a JSON shape by _api, fills the fields that request uses,
 * serializes it with JsonUtility and writes the text into a pooled packet.
 */
using Game.Network.SerializableData;
using Garmerel.Network;
using UnityEngine;

namespace Game.Network
{
	public class LobbyRequestBuilder
	{
		private EServerApi _api;

		private string _platformId;

		private int _processId;

		private string _oneSignalId;

		private bool _isDebugBuild;

		private string _nickname;

		private int _skinId;

		private uint _skinColor;

		private string _bankId;

		private string _bankSku;

		private string _purchaseToken;

		private string _marketId;

		private string _language;

		private string _deviceModel;

		private string _os;

		private string _resolution;

		private string _clientBuild;

		/// <summary>
		/// Sent as packageName only with purchase requests.
		/// </summary>
		private const string PACKAGE_NAME = "com.garmerel.neon";

		private int _adId;

		private string _adAction;

		public LobbyRequestBuilder()
		{
		}

		/// <summary>
		/// The chosen api decides which of the stored fields ConvertToNetPacket will actually send.
		/// </summary>
		public LobbyRequestBuilder API(EServerApi type)
		{
			_api = type;
			return this;
		}

		public LobbyRequestBuilder WithPlatformId(string id)
		{
			_platformId = id;
			return this;
		}

		public LobbyRequestBuilder SetProcessId(int id)
		{
			_processId = id;
			return this;
		}

		public LobbyRequestBuilder SetPlayerInfo(string name, int id, uint color)
		{
			_nickname = name;
			_skinId = id;
			_skinColor = color;
			return this;
		}

		/// <summary>
		/// These values are read only by the Session request, as its caps object.
		/// </summary>
		public LobbyRequestBuilder SetAnalyticsInfo(string lang, string deviceModel, string os, string resolution, string clientBuild)
		{
			_language = lang;
			_deviceModel = deviceModel;
			_os = os;
			_resolution = resolution;
			_clientBuild = clientBuild;
			return this;
		}

		public LobbyRequestBuilder SetAdInfo(int adId, string action)
		{
			_adId = adId;
			_adAction = action;
			return this;
		}

		public LobbyRequestBuilder SetOneSignalId(string id)
		{
			_oneSignalId = id;
			return this;
		}

		public LobbyRequestBuilder SetDebugBuildFlag(bool flag)
		{
			_isDebugBuild = flag;
			return this;
		}

		public LobbyRequestBuilder ReportBankInfo(string bankId, string sku, string purchaseToken)
		{
			_bankId = bankId;
			_bankSku = sku;
			_purchaseToken = purchaseToken;
			return this;
		}

		public LobbyRequestBuilder ReportMarketInfo(string marketId)
		{
			_marketId = marketId;
			return this;
		}

		/// <summary>
		/// Language, device, OS, resolution and client build are not carried over, because
		/// LobbyRequest has nothing to hold them.
		/// </summary>
		public static implicit operator LobbyRequest(LobbyRequestBuilder builder)
		{
			return new LobbyRequest(builder._api, builder._platformId, builder._processId, builder._nickname, builder._skinId, builder._skinColor, builder._bankId, builder._bankSku, builder._purchaseToken, builder._marketId, builder._oneSignalId, builder._isDebugBuild, builder._adId, builder._adAction);
		}

		public NetPacket ConvertToNetPacket()
		{
			string empty = string.Empty;
			string text = string.Empty;
			Authvars authvars = new Authvars
			{
				platformId = _platformId
			};
			// Stays null for any api value the switch does not list, such as Unknown.
			object obj = null;
			// The same project tag goes into every request shape below.
			empty = "neon-and";
			switch (_api)
			{
			case EServerApi.Library:
				obj = new MasterLibData
				{
					api = "lib",
					project = empty,
					requestId = (int)_api
				};
				break;
			case EServerApi.Register:
				// Register reuses the join shape but fills only pid, project and requestId, with
				// no authvars. Nickname, skin and color keep their defaults.
				obj = new MasterJoinData
				{
					api = "register",
					project = empty,
					pid = _processId,
					requestId = (int)_api
				};
				break;
			case EServerApi.Authorize:
				// The shape is chosen by Unity's runtime Debug.isDebugBuild, not by _isDebugBuild.
				// That stored flag is sent as devBuild, and only inside the debug shape.
				if (!Debug.isDebugBuild)
				{
					obj = new MasterAuthorizeData
					{
						api = "authorize",
						project = empty,
						authvars = authvars,
						pid = _processId,
						requestId = (int)_api
					};
				}
				else
				{
					obj = new MasterAuthorizeDataDebug
					{
						api = "authorize",
						project = empty,
						authvars = authvars,
						pid = _processId,
						requestId = (int)_api,
						devBuild = _isDebugBuild
					};
				}
				break;
			case EServerApi.Session:
			{
				MasterSessionCapsData caps = new MasterSessionCapsData
				{
					lang = _language,
					device = _deviceModel,
					os = _os,
					resolution = _resolution,
					client = _clientBuild
				};
				obj = new MasterSessionData
				{
					api = "session",
					project = empty,
					authvars = authvars,
					caps = caps,
					requestId = (int)_api
				};
				break;
			}
			case EServerApi.Stats:
				obj = new MasterStatsData
				{
					api = "stats",
					project = empty,
					authvars = authvars,
					pid = _processId,
					requestId = (int)_api
				};
				break;
			// _adId and _adAction reach the server only through this case.
			case EServerApi.Ad:
				obj = new MasterAdData
				{
					api = "ad",
					project = empty,
					authvars = authvars,
					id = _adId,
					action = _adAction,
					requestId = (int)_api
				};
				break;
			case EServerApi.TopHundred:
				obj = new MasterTopHunderData
				{
					api = "top",
					project = empty,
					authvars = authvars,
					pid = _processId,
					requestId = (int)_api
				};
				break;
			case EServerApi.Join:
				obj = new MasterJoinData
				{
					api = "join",
					project = empty,
					authvars = authvars,
					pid = _processId,
					nickname = _nickname,
					skin = _skinId,
					color = _skinColor,
					requestId = (int)_api,
					oneSignalId = _oneSignalId
				};
				break;
			case EServerApi.Purchase:
				// Purchase sends platformId as its own field rather than inside authvars.
				obj = new MasterPurchaseData
				{
					api = "billing.callback",
					project = empty,
					platformId = _platformId,
					requestId = (int)_api,
					bankId = _bankId,
					sku = _bankSku,
					packageName = PACKAGE_NAME,
					purchaseToken = _purchaseToken
				};
				break;
			case EServerApi.MarketBuy:
				obj = new MasterMarketBuyData
				{
					api = "market.buy",
					project = empty,
					requestId = (int)_api,
					authvars = authvars,
					marketId = _marketId
				};
				break;
			case EServerApi.Connect:
				obj = new MasterConnectData
				{
					api = "connect",
					project = empty,
					platformId = _platformId,
					pid = _processId,
					requestId = (int)_api
				};
				break;
			case EServerApi.DailyQuestComplete:
				obj = new MasterDailyQuestData
				{
					api = "dailyQuests.complete",
					project = empty,
					authvars = authvars,
					requestId = (int)_api
				};
				break;
			case EServerApi.TutorialComplete:
				obj = new MasterTutorialData
				{
					api = "tutorial.done",
					project = empty,
					authvars = authvars,
					requestId = (int)_api
				};
				break;
			}
			text = JsonUtility.ToJson(obj);
			Debug.Log("----> " + text);
			// Unlike GameServer.CreatePacket, this does not set the packet's byte order.
			NetPacket netPacket = NetPool.Instance.CreatePacket();
			netPacket.WriteString(text);
			return netPacket;
		}
	}
}
