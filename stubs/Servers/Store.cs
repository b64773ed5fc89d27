// Stand-in for the game backend's data: the player records (credits, rating, skins, daily quests,
// totals, last match) and the game library (control values, scene, skins, market, bank, locale, ad)
// that the lobby and game server stand-ins share. Kept in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StandIn.Servers
{
    public sealed class Quest
    {
        public string Type; public float Target, Current; public int Drop; public bool Claimed;
        public JsonObject ToJson() => new() { ["type"] = Type, ["data"] = new JsonObject { ["current"] = Current, ["target"] = Target, ["drop"] = Drop } };
    }

    public sealed class PlayerRecord
    {
        public string PlatformId, Nickname = "", Lang = "", Device = "";
        public bool IsBot, TutorialDone;
        public int Sessions, Credits, Skin = 1, Games, Kills, Meals;
        public uint Color;
        public float Rating, MaxMass;
        public List<int> Skins = new() { 1 };
        public Dictionary<string, int> Boosts = Store.BoostKeys.ToDictionary(k => k, _ => 0);
        public List<Quest> Quests = new();
        public double QuestsNextTime;
        public JsonObject LastGame;
        public HashSet<string> Tokens = new();
        public Dictionary<int, (int views, int clicks)> Ads = new();
        public string ShownName => Nickname.Length > 0 ? Nickname : "Player " + PlatformId;
    }

    public sealed class Ticket { public int Pid; public string PlatformId, Nickname; public int Skin; public uint Color; }

    public sealed class Store
    {
        public static readonly string[] BoostKeys = { "magnet", "rock", "fat", "shield", "stealth" };
        static readonly (string type, float target, int drop)[] QuestKinds =
        {
            ("meals", 30, 50), ("kills", 1, 100), ("boosts", 3, 60), ("massOnce", 1.5f, 80), ("mass", 3, 70),
            ("magnets", 1, 40), ("shields", 1, 40), ("rocks", 1, 40), ("stealthes", 1, 40),
        };
        static readonly string[] BotNames = { "Orbit", "Nova", "Pixel", "Comet", "Blaze", "Quark", "Vortex", "Echo" };

        public readonly object Lock = new();
        public readonly Dictionary<string, PlayerRecord> Players = new();
        public readonly Dictionary<int, Ticket> Tickets = new();
        public int AndroidVersion, RoundSeconds = 180, StartCredits = 500, PhysicsFps = 20, LobbyReconnectTime = 3;
        public string GameHostName = "arena1", BundleFile = "arena.unity3d", BundleScene = "Assets/Scenes/Arena.unity", AdFile = "banner.png";
        public readonly float[] BoostDurations = { 0, 0, 8, 8, 8, 8 }; // by EBuff value: None, Mass, Magnet, Spikes, Shield, Stealth
        int _nextId, _nextPid;

        public Store()
        {
            for (int i = 0; i < BotNames.Length; i++)
            {
                var b = NewPlayer("bot-" + (i + 1));
                b.IsBot = true; b.TutorialDone = true; b.Nickname = BotNames[i]; b.Skin = i % 8 + 1;
                b.Rating = 40 * (BotNames.Length - i); b.MaxMass = 0.6f + 0.2f * (BotNames.Length - i); b.Games = 10 + i;
            }
        }

        public static double NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public PlayerRecord NewPlayer(string platformId = null)
        {
            var p = new PlayerRecord { PlatformId = platformId ?? $"standin-{++_nextId}-{Guid.NewGuid().ToString("N")[..8]}", Credits = StartCredits };
            Players[p.PlatformId] = p;
            RefreshQuests(p);
            return p;
        }

        public PlayerRecord Find(string platformId) =>
            platformId != null && Players.TryGetValue(platformId, out var p) ? p : null;

        public IEnumerable<PlayerRecord> Bots => Players.Values.Where(p => p.IsBot);

        // Three quests a day, chosen by the day and the player; new ones once nextTime has passed.
        public void RefreshQuests(PlayerRecord p)
        {
            if (p.QuestsNextTime > NowMs) return;
            long day = (long)(NowMs / 86400000);
            int seed = (int)(day % 1000) + p.PlatformId.Length;
            p.Quests = Enumerable.Range(0, 3).Select(i => QuestKinds[(seed + i * 3) % QuestKinds.Length])
                .Select(k => new Quest { Type = k.type, Target = k.target, Drop = k.drop }).ToList();
            p.QuestsNextTime = (day + 1) * 86400000.0;
        }

        public JsonObject DailyQuests(PlayerRecord p)
        {
            RefreshQuests(p);
            return new JsonObject
            {
                ["nextTime"] = p.QuestsNextTime,
                ["quests"] = new JsonArray(p.Quests.Where(q => q.Current < q.Target).Select(q => (JsonNode)q.ToJson()).ToArray()),
                ["completed"] = new JsonArray(p.Quests.Where(q => q.Current >= q.Target && !q.Claimed).Select(q => (JsonNode)q.ToJson()).ToArray()),
            };
        }

        public JsonObject BoostsJson(Dictionary<string, int> b)
        {
            var o = new JsonObject();
            foreach (var k in BoostKeys) o[k] = b[k];
            o["total"] = b.Values.Sum();
            return o;
        }

        public JsonObject Statistics(PlayerRecord p) => new()
        {
            ["games"] = p.Games, ["kills"] = p.Kills, ["maxmass"] = p.MaxMass, ["meals"] = p.Meals, ["boosts"] = BoostsJson(p.Boosts),
        };

        public static JsonObject EmptyLastGame() => new()
        {
            ["meals"] = 0, ["maxmass"] = 0, ["gainedmass"] = 0, ["boosts"] = new JsonObject { ["total"] = 0 }, ["kills"] = 0,
            ["ratingGained"] = 0, ["creditsGained"] = 0, ["reason"] = "", ["killedBy"] = Entry(0, "", 1, 0, 0, 0, 0, 0, 0), ["leaderboard"] = new JsonArray(),
        };

        public static JsonObject Entry(int id, string nick, int skin, int kills, float maxmass, float gained, int meals, float rating, int games) => new()
        {
            ["id"] = id, ["nickname"] = nick, ["skin"] = skin,
            ["stats"] = new JsonObject { ["kills"] = kills, ["maxmass"] = maxmass, ["gainedmass"] = gained, ["meals"] = meals },
            ["meta"] = new JsonObject { ["rating"] = rating, ["games"] = games },
        };

        public Ticket AddTicket(PlayerRecord p)
        {
            var t = new Ticket { Pid = ++_nextPid, PlatformId = p.PlatformId, Nickname = p.Nickname, Skin = p.Skin, Color = p.Color };
            Tickets[t.Pid] = t;
            return t;
        }

        public Ticket TakeTicket(int pid, string platformId)
        {
            var t = Tickets.TryGetValue(pid, out var a) ? a
                : Tickets.Values.LastOrDefault(x => x.PlatformId == platformId) ?? Tickets.Values.OrderBy(x => x.Pid).LastOrDefault();
            if (t != null) Tickets.Remove(t.Pid);
            return t;
        }

        // The figures of a finished match go into the player's totals, credits, rating and quests.
        public void RecordMatch(PlayerRecord p, MatchResult r)
        {
            p.Games++; p.Kills += r.Kills; p.Meals += r.Meals; p.MaxMass = Math.Max(p.MaxMass, r.MaxMass);
            foreach (var k in BoostKeys) p.Boosts[k] += r.Boosts[k];
            p.Credits += r.CreditsGained; p.Rating = Math.Max(0, p.Rating + r.RatingGained);
            RefreshQuests(p);
            foreach (var q in p.Quests.Where(q => !q.Claimed))
            {
                q.Current = q.Type switch
                {
                    "meals" => q.Current + r.Meals, "kills" => q.Current + r.Kills, "boosts" => q.Current + r.Boosts.Values.Sum(),
                    "massOnce" => Math.Max(q.Current, r.MaxMass), "mass" => q.Current + r.GainedMass,
                    "magnets" => q.Current + r.Boosts["magnet"], "shields" => q.Current + r.Boosts["shield"],
                    "rocks" => q.Current + r.Boosts["rock"], "stealthes" => q.Current + r.Boosts["stealth"], _ => q.Current,
                };
                q.Current = Math.Min(q.Current, q.Target);
            }
            p.LastGame = r.ToJson(this);
        }

        // ---- the game library (lib) ----
        public static readonly (int id, string color, int price)[] Market =
            { (1, "0,200,255", 0), (2, "255,60,60", 100), (3, "60,255,90", 250), (4, "255,200,0", 400), (5, "200,80,255", 600), (6, "255,120,200", 800), (7, "255,255,255", 1200), (8, "30,30,30", 2000) };
        public static readonly (int id, string sku, int amount)[] Bank = { (1, "credits_500", 500), (2, "credits_1200", 1200), (3, "credits_3000", 3000), (4, "credits_8000", 8000) };
        public static readonly (int id, string title, string file, string url)[] AdList = { (1, "Stand-in ad", "banner.png", "http://cdn.example/arena/ad.html") };

        public JsonObject Library()
        {
            var client = new JsonObject
            {
                ["poolMeals"] = 300, ["poolPlayers"] = 30, ["scale"] = 1, ["minSwipeMagnitude"] = 20, ["maxSwipeMagnitude"] = 500, ["touchSensitivity"] = 5,
                ["rotatePower"] = 2, ["continuousMagnitudeCoeff"] = 0.25, ["orbitCamHeight"] = 20, ["orbitCamDistance"] = 5, ["rearCamHeight"] = 3, ["rearCamDistance"] = 6,
                ["physicsFps"] = PhysicsFps, ["lobbyReconnectTime"] = LobbyReconnectTime, ["vkGroupLink"] = "http://cdn.example/arena/group.html",
                ["ratePopupShowTime"] = 24, ["adPopupShowTime"] = 24, ["adPopupForNewUser"] = false, ["androidVersion"] = AndroidVersion,
                ["tutorialDelay"] = 1, ["eatTutorialComicsDelay"] = 3, ["killTutorialComicsDelay"] = 3,
                ["boostDurations"] = new JsonObject { ["magnet"] = BoostDurations[2], ["rock"] = BoostDurations[3], ["shield"] = BoostDurations[4], ["stealth"] = BoostDurations[5] },
            };
            var locale = new JsonObject();
            foreach (var kv in Locale) locale[kv.Key] = kv.Value;
            return new JsonObject
            {
                ["control"] = new JsonObject { ["client"] = client },
                ["scene"] = new JsonArray(new JsonObject { ["id"] = 1, ["graphics"] = new JsonArray(new JsonObject { ["platform"] = "and", ["data"] = new JsonObject { ["file"] = BundleFile, ["crc"] = "0" } }) }),
                ["skin"] = new JsonArray(Market.Select(m => (JsonNode)new JsonObject { ["id"] = m.id, ["systemName"] = "ball" + m.id }).ToArray()),
                ["currency"] = new JsonArray(new JsonObject { ["id"] = 1, ["title"] = "Credits", ["name"] = "credits", ["preview"] = "" }),
                ["bank"] = new JsonArray(Bank.Select((b, i) => (JsonNode)new JsonObject
                {
                    ["id"] = b.id, ["commonId"] = "CREDITS" + b.id, ["platformId"] = new JsonArray(new JsonObject { ["platform"] = "and", ["data"] = b.sku }),
                    ["targeting"] = 0, ["currency"] = 1, ["amount"] = b.amount, ["price"] = 0, ["type"] = 0, ["order"] = i, ["title"] = b.amount + " credits",
                    ["description"] = "", ["preview"] = "", ["picture"] = "",
                }).ToArray()),
                ["market"] = new JsonArray(Market.Select(m => (JsonNode)new JsonObject
                {
                    ["title"] = "Ball " + m.id, ["description"] = "", ["skin"] = m.id, ["price"] = m.price, ["systemName"] = "ball" + m.id, ["color"] = m.color, ["id"] = m.id,
                }).ToArray()),
                ["locale"] = locale,
                ["ad"] = new JsonArray(AdList.Select(a => (JsonNode)new JsonObject { ["id"] = a.id, ["title"] = a.title, ["file"] = a.file, ["url"] = a.url }).ToArray()),
            };
        }

        static readonly Dictionary<string, string> Locale = @"backBtn=Back|leaderboardTitle=Leaders|settingsTitle=Settings|settingsSoundBtn=Sound|settingsMusicBtn=Music|settingsControlsTypeBtn=Controls
|settingsQualityBtn=Quality|settingsExitBtn=Exit|settingsPlayBtn=Play|lobbySelectSkinTitle=Select skin|lobbySelectColorTitle=Select colour|lobbyNameTitle=Name
|lobbyNamePlaceholder=Enter nickname|lobbyCurrentSkinLabel=Current|lobbySelectSkinBtn=Select|lobbyBuySkinBtn=Buy|lobbyBuySkinConfirmTitle=Buy skin?
|lobbyBuySkinConfirmLabel=Buy this skin?|lobbyMarketBtn=Market|lobbyStatisticBtn=Statistics|lobbyQuestBtn=Quests|lobbyPlayBtn=Play|summaryTitle=Statistics
|summaryGames=Games|summaryKills=Kills|summaryMaxMass=Max mass|summaryMeals=Meals|summaryTotalBoosts=Boosts|summaryBoostMagnet=Magnets|summaryBoostRock=Spikes
|summaryBoostFat=Mass|summaryBoostShield=Shields|summaryBoostStealth=Stealth|resultTitle=Result|resultMeals=Meals|resultMaxMass=Max mass|resultGainedMass=Gained mass
|resultGainedRate=Rating|resultBoosts=Boosts|resultKills=Kills|resultCredits=Credits|bankBuyBtn=Buy|questCompleteTitle=Quests complete|questAllCompleted=All quests done. New in
|questNextTime=Next quests in|questItemDescription=Gain mass|questItemTitle1=Quest|questItemTitle2=Quests|questItemTitle3=Quests|confirmQuitGame=Quit the game?
|joinToGameLoader=Joining|levelBundleLoader=Loading level|joinToGameError=Cannot join the game|authorizeLoader=Authorizing|registerLoader=Registering
|libraryLoader=Loading library|statsLoader=Loading statistics|purchaseLoader=Purchasing|connectLoader=Connecting|gameServerLoader=Connecting to the game
|lobbyServerLoader=Connecting to the lobby|reconnectLoader=Reconnecting|errorPopupTitle=Error|connectivityError=No connection|serverResponseError=The server is not answering
|ratePopupTitle=Rate the game|ratePopupLinkBtn=Rate|ratePopupCancelBtn=Later|updatePopupTitle=Update|updatePopupDescription=A new version is out. Please update.
|topStatsBtn=Top|userStatsBtn=Me|marketSkinBtn=Skins|marketChestsBtn=Chests|statsNicknameLabel=Nickname|statsRateLabel=Rating|statsMaxWeightLabel=Max mass
|marketCurrentLabel=Current|marketBoughtLabel=Bought|questMassOnce=Reach mass in one game|questMeals=Eat meals|questKills=Eat players|questBoosts=Take boosts
|questRocks=Take spikes|questMagnets=Take magnets|questShields=Take shields|questStealthes=Take stealth|roundCompleteContinueBtn=Continue|roundCompleteTitle=Round over
|roundCompleteDescription=Your place|killedByTitle=You were eaten|killedByStatisticTitle=Statistics|killedByPositionTitle=Place|killedByMassTitle=Mass
|killedByKillsTitle=Kills|killedByExitBtn=Exit|killedByQuestBtn=Quests|killedByPlayBtn=Play|roundOverTitle=Round over|roundOverRatingTitle=Rating
|roundOverСurrencyTitle=Credits|roundOverLeaderboardTitle=Leaders|leaderboardRatingTitle=Rating|turnLeftTutorialTask=Turn left|turnRightTutorialTask=Turn right
|accelerationTutorialTask=Touch with two fingers to speed up|tutorialCompletedTitle=Tutorial complete|tutorialComplementTitle=Well done!"
            .Split('|').Select(s => s.Trim().Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
    }

    // One finished match of one player, as the game server computed it.
    public sealed class MatchResult
    {
        public string Reason; public int Meals, Kills, CreditsGained; public float MaxMass, GainedMass, RatingGained;
        public Dictionary<string, int> Boosts = Store.BoostKeys.ToDictionary(k => k, _ => 0);
        public JsonObject KilledBy = Store.EmptyLastGame()["killedBy"].DeepClone().AsObject();
        public JsonArray Leaderboard = new();
        public JsonObject ToJson(Store s) => new()
        {
            ["meals"] = Meals, ["maxmass"] = MaxMass, ["gainedmass"] = GainedMass, ["boosts"] = s.BoostsJson(Boosts), ["kills"] = Kills,
            ["ratingGained"] = RatingGained, ["creditsGained"] = CreditsGained, ["reason"] = Reason, ["killedBy"] = KilledBy.DeepClone(), ["leaderboard"] = Leaderboard.DeepClone(),
        };
    }
}
