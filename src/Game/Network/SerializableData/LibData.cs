/*
 * Serializable shapes for client settings and player progress payloads: client tuning, boost
 * durations and counts, daily quests, match results with leaderboards, lifetime stats, top-hundred
 * and ad lists, and small authorize, register, connect and join replies. Structs nest by value, so
 * MatchStatsData embeds BoostData and RoundCompleteLeaderboardData, and StatsResponse embeds
 * MatchStatsData and DailyQuestsData. With name-based serializers such as Unity's JsonUtility,
 * field names act as payload keys, so renaming a field stops it being filled from the old key.
 */
using System;
using UnityEngine;

namespace Game.Network.SerializableData {

	[System.Serializable]
	public struct ClientData {
		public int poolMeals;
		public int poolPlayers;
		public float scale;
		public float minSwipeMagnitude;
		public float maxSwipeMagnitude;
		public float touchSensitivity;
		public float rotatePower;
		public float continuousMagnitudeCoeff;
		public float orbitCamHeight;
		public float orbitCamDistance;
		public float rearCamHeight;
		public float rearCamDistance;
		public int physicsFps;
		public int lobbyReconnectTime;
		public string vkGroupLink;
		public int ratePopupShowTime;
		public int adPopupShowTime;
		public bool adPopupForNewUser;
		public int androidVersion;
		public float tutorialDelay;
		public float eatTutorialComicsDelay;
		public float killTutorialComicsDelay;
		/// <summary>
		/// Nested by value, so every ClientData holds exactly one set of the four boost durations.
		/// </summary>
		public BoostDurationsData boostDurations;
	}

	[System.Serializable]
	public struct BoostDurationsData {
		public float magnet;
		public float rock;
		public float shield;
		public float stealth;
	}

	[System.Serializable]
	public struct BoostData {
		public int magnet;
		public int rock;
		public int fat;
		public int shield;
		public int stealth;
		/// <summary>
		/// The total is stored as its own count; nothing in this struct derives it from the five
		/// per-kind fields.
		/// </summary>
		public int total;
	}
	
	[System.Serializable]
	public struct CurrencyData {
		public int credits;
	}
	
	[System.Serializable]
	public struct DailyQuestsData {
		public double nextTime;
		/// <summary>
		/// Open and finished quests arrive as two separate arrays rather than as a status flag on
		/// each QuestData.
		/// </summary>
		public QuestData[] quests;
		public QuestData[] completed;
	}

	[System.Serializable]
	public struct QuestData {
		/// <summary>
		/// The type string decides what current and target measure; both are floats, so progress is
		/// not limited to whole numbers.
		/// </summary>
		public string type;
		public QuestInternalData data;
	}

	[System.Serializable]
	public struct QuestInternalData {
		public float current;
		public float target;
		public int drop;
	}
	
	[System.Serializable]
	public struct MatchStatsData {
		public int meals;
		public float maxmass;
		public float gainedmass;
		public BoostData boosts;
		public int kills;
		public float ratingGained;
		public int creditsGained;
		public string reason;
		/// <summary>
		/// A single entry with the same shape as each row of the leaderboard array below.
		/// </summary>
		public RoundCompleteLeaderboardData killedBy;
		public RoundCompleteLeaderboardData[] leaderboard;
	}
	
	[System.Serializable]
	public struct RoundCompleteLeaderboardData {
		public int id;
		public string nickname;
		public int skin;
		public LeaderboardStatsData stats;
		public LeaderboardMetaData meta;
	}
	
	[System.Serializable]
	public struct LeaderboardStatsData {
		public int kills;
		public float maxmass;
		public float gainedmass;
		public int meals;
	}
	
	[System.Serializable]
	public struct LeaderboardMetaData {
		public float rating;
		public int games;
	}
		
	[System.Serializable]
	public struct StatsData {
		public int games;
		public int kills;
		public float maxmass;
		public int meals;
		public BoostData boosts;
	}
	
	[System.Serializable]
	public struct StatsResponse {
		public float rating;
		public StatsData stats;
		/// <summary>
		/// Reuses MatchStatsData and DailyQuestsData, the same types UserData holds in lastGame and
		/// dailyQuests.
		/// </summary>
		public MatchStatsData lastGame;
		public DailyQuestsData dailyQuests;
	}
	
	[System.Serializable]
	public struct TopHundredData {
		public string platform_id;
		public string nickname;
		public float rating;
		public float maxmass;
	}
	
	[System.Serializable]
	public struct TopHundredResponse {
		public TopHundredData[] top;
	}
	
	[System.Serializable]
	public struct AdLibData {
		public int id;
		public string title;
		public string file;
		public string url;
	}
	
	[System.Serializable]
	public struct AdResponse {
		public AdLibData[] ad;
	}

	[System.Serializable]
	public struct AuthorizeData {
		public string nickname;
	}

	[System.Serializable]
	public struct AuthorizeResponse {
		public UserData user;
	}

	[System.Serializable]
	public struct RegisterResponse {
		public string platformId;
	}

	[System.Serializable]
	public struct ConnectResponse {
		public int udp;
	}

	[System.Serializable]
	public struct JoinResponse {
		public string hostname;
		/// <summary>
		/// The pid is a uint here, while RedirectData and the master request structs carry pid as
		/// an int.
		/// </summary>
		public uint pid;
		public float timeleft;
	}

}
