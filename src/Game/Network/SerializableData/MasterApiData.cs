/*
 * Defines the master-server message shapes: EServerApi numbers the API calls, request structs
 * carry them, and generic envelopes wrap the replies. Most requests share api, project, requestId
 * and format, and the authenticated ones add Authvars. Replies arrive as MasterResponseData,
 * MasterErrorData or MasterRedirectData, each pairing a payload of type T with the system block
 * and a requestId that ties it back to its request. MasterResponseEvent has no requestId, so it
 * cannot be matched to a request that way.
 */
using System;
using UnityEngine;
using Game.Network.SerializableData;

/// <summary>
/// Backed by uint: Unknown is 0 and the thirteen calls run from 100 to 112 in declaration order.
/// </summary>
public enum EServerApi : uint {
	Unknown = 0,
	Register = 100,
	Authorize = 101,
	Join = 102,
	Connect = 103,
	Library = 104,
	Purchase = 105,
	MarketBuy = 106,
	Session = 107,
	Stats = 108,
	DailyQuestComplete = 109,
	TopHundred = 110,
	Ad = 111,
	TutorialComplete = 112,
}

namespace Game.Network.SerializableData {

	[System.Serializable]
	public struct system {
		public string host;
		public double generation;
		public double time;
		public uint pid;
	}

	[System.Serializable]
	public struct Authvars {
		public string platformId;
		/// <summary>
		/// Ref and Try are capitalized because ref and try are C# keywords and could only be used
		/// as field names with an @ prefix.
		/// </summary>
		public string Ref;
		public bool Try;
		public int inviteId;
		public string sig;
	}

	[System.Serializable]
	public struct Format {
		public string serialize;
		public string compress;
	}

	[System.Serializable]
	public struct RedirectData {
		public string project;
		public string host;
		public int pid;
	}

	[System.Serializable]
	public struct ErrorResponse {
		public string type;
		public string message;
		/// <summary>
		/// The meta field is typed as object, so its shape is not fixed by this struct.
		/// </summary>
		public object meta;
		public string[] stack;
	}

	[System.Serializable]
	public struct MasterResponseData<T> { 
		public T response;
		public system system;
		public uint requestId;
	}

	[System.Serializable]
	public struct MasterResponseEvent<T> { 
		public T response;
		public system system;
	}

	[System.Serializable]
	public struct MasterErrorData<T> { 
		public T error;
		public system system;
		public uint requestId;
	}

	[System.Serializable]
	public struct MasterRedirectData<T> { 
		public T redirect;
		public system system;
		public uint requestId;
	}

	[System.Serializable]
	public struct MasterCommonData {
		/// <summary>
		/// The requestId is an int here and in the request structs but a uint in the reply
		/// envelopes, so matching a reply to its request needs a conversion.
		/// </summary>
		public int requestId;
	}

	[System.Serializable]
	public struct MasterLibData { 
		public string api;
		public string project;
		public int requestId;
	}

	/// <summary>
	/// Like MasterPurchaseData, this identifies the player by platformId instead of Authvars.
	/// </summary>
	[System.Serializable]
	public struct MasterConnectData {
		public string api;
		public string project;
		public string platformId;
		public string nickname;
		public int pid;
		public int requestId;
		public int index;
		public Format format;
	}

	[System.Serializable]
	public struct MasterAuthorizeData { 
		public string api;
		public string project;
		public Authvars authvars;
		public int pid;
		public int requestId;
		public Format format;
	}

	[System.Serializable]
	public struct MasterAuthorizeDataDebug {
		public string api;
		public string project;
		public Authvars authvars;
		public int pid; 
		public int requestId;
		public Format format;
		public bool devBuild;
	}

	[System.Serializable]
	public struct MasterSessionData {
		public string api;
		public string project;
		public Authvars authvars;
		/// <summary>
		/// The caps field bundles client device details as strings, and unlike the authorize
		/// request this one sends no pid.
		/// </summary>
		public MasterSessionCapsData caps;
		public int requestId;
		public Format format;
	}

	[System.Serializable]
	public struct MasterSessionCapsData {
		public string lang;
		public string device;
		public string os;
		public string resolution;
		public string client;
	}

	[System.Serializable]
	public struct MasterJoinData { 
		public string api;
		public string project;
		public Authvars authvars;
		public int pid;
		public int requestId;
		public string nickname;
		public int skin;
		public uint color;
		public Format format;
		public string oneSignalId;
	}

	[System.Serializable]
	public struct MasterStatsData { 
		public string api;
		public string project;
		public Authvars authvars;
		public int pid; 
		public int requestId;
		public Format format;
	}

	[System.Serializable]
	public struct MasterDailyQuestData { 
		public string api;
		public string project;
		public Authvars authvars;
		public int requestId;
		public Format format;
	}
	
	[System.Serializable]
	public struct MasterTopHunderData {
		public string api;
		public string project;
		public Authvars authvars;
		public int pid; 
		public int requestId;
		public Format format;
	}
	
	[System.Serializable]
	public struct MasterAdData {
		public string api;
		public string project;
		public Authvars authvars;
		public int requestId;
		public Format format;
		public int id;
		public string action;
	}

	[System.Serializable]
	public struct MasterMarketBuyData { 
		public string api;
		public string project;
		public Authvars authvars;
		public int requestId;
		public string marketId;
		public Format format;
	}

	[System.Serializable]
	public struct MasterPurchaseData { 
		public string api;
		public string project;
		public string platformId;
		public int requestId;
		public string bankId;
		public string sku;
		/// <summary>
		/// Carries the store purchase details sku, packageName and purchaseToken alongside the
		/// bankId of the offer.
		/// </summary>
		public string packageName;
		public string purchaseToken;
		public Format format;
	}

	[System.Serializable]
	public struct MasterTutorialData {
		public string api;
		public string project;
		public Authvars authvars;
		public int requestId;
		public Format format;
	}

}
