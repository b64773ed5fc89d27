/*
 * Holds a lobby request's parameters as read-only values. Setters are protected, so outside code
 * only reads them, and LobbyRequestBuilder's implicit conversion fills them from its fields. The
 * builder's analytics fields have no property here.
 */
using Game.Network.SerializableData;
using Garmerel.Network;
using UnityEngine;

namespace Game.Network
{
	public class LobbyRequest
	{
		public EServerApi Api
		{
			get;
			protected set;
		}

		public string PlatformId
		{
			get;
			protected set;
		}

		public int ProcessId
		{
			get;
			protected set;
		}

		public string OneSignalId
		{
			get;
			protected set;
		}

		public bool IsDebugBuild
		{
			get;
			protected set;
		}

		public string Nickname
		{
			get;
			protected set;
		}

		public int SkinId
		{
			get;
			protected set;
		}

		public uint SkinColor
		{
			get;
			protected set;
		}

		public string BankId
		{
			get;
			protected set;
		}

		public string BankSku
		{
			get;
			protected set;
		}

		public string PurchaseToken
		{
			get;
			protected set;
		}

		public string MarketId
		{
			get;
			protected set;
		}

		public int AdId
		{
			get;
			protected set;
		}

		public string AdAction
		{
			get;
			protected set;
		}

		/// <summary>
		/// Note the parameter order: oneSignalId and isDebugBuild come after marketId. The
		/// builder's conversion passes its arguments by position, so reordering these parameters
		/// would silently swap values of the same type.
		/// </summary>
		public LobbyRequest(EServerApi api, string platformId, int processId, string nickname, int skinId, uint skinColor, string bankId, string bankSku, string purchaseToken, string marketId, string oneSignalId, bool isDebugBuild, int adId, string adAction)
		{
			Api = api;
			PlatformId = platformId;
			ProcessId = processId;
			Nickname = nickname;
			SkinId = skinId;
			SkinColor = skinColor;
			BankId = bankId;
			BankSku = bankSku;
			PurchaseToken = purchaseToken;
			MarketId = marketId;
			OneSignalId = oneSignalId;
			IsDebugBuild = isDebugBuild;
			AdId = adId;
			AdAction = adAction;
		}
	}
}
