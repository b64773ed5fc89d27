/*
 * Shapes the library payload that bundles client settings, scene asset bundles, skins, currencies,
 * bank offers, market items and localized UI text into one LibResponse. Each section is a wrapper
 * struct whose single field repeats the section's name, so the real data sits one level deeper
 * than it first appears. Array-valued sections hold one entry per id. Several entries are
 * themselves lists keyed by a platform string, such as scene graphics and bank platform ids.
 */
namespace Game.Network.SerializableData {

	[System.Serializable]
	public struct LibResponse {
		/// <summary>
		/// Every section is a struct, so the section itself is never null, though an array inside
		/// it can be.
		/// </summary>
		public ControlResponse control;
		public SceneResponse scene;
		public SkinResponse skin;
		public CurrencyResponse currency;
		public BankResponse bank;
		public MarketResponse market;
		public LocaleResponse locale;
	}

	[System.Serializable]
	public struct ControlResponse {
		/// <summary>
		/// This is the second level of nesting, and ClientLibData adds a third, so reading touch
		/// sensitivity goes through lib.control.control.client.touchSensitivity.
		/// </summary>
		public ClientLibData control;
	}

	[System.Serializable]
	public struct ClientLibData {
		public ClientData client;
	}

	[System.Serializable]
	public struct SceneResponse {
		public SceneLibData[] scene;
	}

	[System.Serializable]
	public struct SceneLibData {
		public int id;
		/// <summary>
		/// Holds one bundle per platform string, so picking a bundle means matching platform first
		/// and only then reading file and crc.
		/// </summary>
		public BundleLibData[] graphics;
	}

	[System.Serializable]
	public struct BundleLibData {
		public string platform;
		public BundleData data;
	}

	[System.Serializable]
	public struct BundleData {
		public string file;
		/// <summary>
		/// The crc arrives as a string, so a numeric checksum must be parsed before any comparison.
		/// </summary>
		public string crc;
	}

	[System.Serializable]
	public struct SkinResponse {
		public SkinLibData[] skin;
	}

	[System.Serializable]
	public struct SkinLibData {
		public int id;
		public string systemName;
	}

	[System.Serializable]
	public struct CurrencyResponse {
		public CurrencyLibData[] currency;
	}

	[System.Serializable]
	public struct CurrencyLibData {
		public int id;
		public string title;
		public string name;
		public string preview;
	}

	[System.Serializable]
	public struct BankResponse {
		public BankLibData[] bank;
	}

	[System.Serializable]
	public struct BankLibData {
		public int id;
		public string commonId;
		/// <summary>
		/// Despite the field's name, this is an array of platform and data pairs, so one offer can
		/// carry a different data string for each platform.
		/// </summary>
		public PlatformLibData[] platformId;
		public int targeting;
		public int currency;
		public int amount;
		public int price;
		public int type;
		public int order;
		public string title;
		public string description;
		public string preview;
		public string picture;
	}

	[System.Serializable]
	public struct PlatformLibData {
		public string platform;
		public string data;
	}

	[System.Serializable]
	public struct MarketResponse {
		public MarketLibData[] market;
	}

	[System.Serializable]
	public struct MarketLibData {
		public string title;
		public string description;
		/// <summary>
		/// Holds a skin id, separate from this item's own id field below.
		/// </summary>
		public int skin;
		public int price;
		public string systemName;
		/// <summary>
		/// The color arrives as a string here, unlike the uint color sent in MasterJoinData.
		/// </summary>
		public string color;
		public int id;
	}

	[System.Serializable]
	public struct LocaleResponse {
		public LocaleLibItem locale;
	}

	/// <summary>
	/// A flat set of localized strings with one field per UI label, so a new label needs a new
	/// field whose name matches its payload key.
	/// </summary>
	[System.Serializable]
	public struct LocaleLibItem {
		public string backBtn;
		public string leaderboardTitle;
		public string settingsTitle;
		public string settingsSoundBtn;
		public string settingsMusicBtn;
		public string settingsControlsTypeBtn;
		public string settingsQualityBtn;
		public string settingsExitBtn;
		public string settingsPlayBtn;
		public string lobbySelectSkinTitle;
		public string lobbySelectColorTitle;
		public string lobbyNameTitle;
		public string lobbyNamePlaceholder;
		public string lobbyCurrentSkinLabel;
		public string lobbySelectSkinBtn;
		public string lobbyBuySkinBtn;
		public string lobbyBuySkinConfirmTitle;
		public string lobbyBuySkinConfirmLabel;
		public string lobbyMarketBtn;
		public string lobbyStatisticBtn;
		public string lobbyQuestBtn;
		public string lobbyPlayBtn;
		public string summaryTitle;
		public string summaryGames;
		public string summaryKills;
		public string summaryMaxMass;
		public string summaryMeals;
		public string summaryTotalBoosts;
		public string summaryBoostMagnet;
		public string summaryBoostRock;
		public string summaryBoostFat;
		public string summaryBoostShield;
		public string summaryBoostStealth;
		public string resultTitle;
		public string resultMeals;
		public string resultMaxMass;
		public string resultGainedMass;
		public string resultGainedRate;
		public string resultBoosts;
		public string resultKills;
		public string resultCredits;
		public string bankBuyBtn;
		public string questCompleteTitle;
		public string questAllCompleted;
		public string questNextTime;
		public string questItemDescription;
		/// <summary>
		/// The three numbered quest titles are separate fields rather than an array, so a fourth
		/// title would need another field.
		/// </summary>
		public string questItemTitle1;
		public string questItemTitle2;
		public string questItemTitle3;
		public string confirmQuitGame;
		public string joinToGameLoader;
		public string levelBundleLoader;
		public string joinToGameError;
		public string authorizeLoader;
		public string registerLoader;
		public string libraryLoader;
		public string statsLoader;
		public string purchaseLoader;
		public string connectLoader;
		public string gameServerLoader;
		public string lobbyServerLoader;
		public string reconnectLoader;
		public string errorPopupTitle;
		public string connectivityError;
		public string serverResponseError;
		public string ratePopupTitle;
		public string ratePopupLinkBtn;
		public string ratePopupCancelBtn;
		public string updatePopupTitle;
		public string updatePopupDescription;
		public string topStatsBtn;
		public string userStatsBtn;
		public string marketSkinBtn;
		public string marketChestsBtn;
		public string statsNicknameLabel;
		public string statsRateLabel;
		public string statsMaxWeightLabel;
		public string marketCurrentLabel;
		public string marketBoughtLabel;
		/// <summary>
		/// One label per quest kind; which QuestData.type selects which label is not decided by
		/// these structs.
		/// </summary>
		public string questMassOnce;
		public string questMeals;
		public string questKills;
		public string questBoosts;
		public string questRocks;
		public string questMagnets;
		public string questShields;
		public string questStealthes;
		public string roundCompleteContinueBtn;
		public string roundCompleteTitle;
		public string roundCompleteDescription;
		public string killedByTitle;
		public string killedByStatisticTitle;
		public string killedByPositionTitle;
		public string killedByMassTitle;
		public string killedByKillsTitle;
		public string killedByExitBtn;
		public string killedByQuestBtn;
		public string killedByPlayBtn;
		public string roundOverTitle;
		public string roundOverRatingTitle;
		public string roundOverСurrencyTitle;
		public string roundOverLeaderboardTitle;
		public string leaderboardRatingTitle;
		public string turnLeftTutorialTask;
		public string turnRightTutorialTask;
		public string accelerationTutorialTask;
		public string tutorialCompletedTitle;
		public string tutorialComplementTitle;
	}

}
