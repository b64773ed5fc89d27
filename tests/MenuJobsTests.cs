/*
 * Drives the client through the menu's panels (market, bank, quests, statistics, settings, play
 * and the after-match panels) and checks the screen dump, the client's log, the saved prefs.json
 * and the server store. Most tests start the servers, open a client with Menu and send typed
 * commands through Click, Play, PlayAndLeave and PlayARound. Those helpers mark the log length
 * before a step so that later waits only match output written after it. The paid purchase test
 * instead runs the program in this process, so the test can switch the store to pay the next
 * purchase.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game.User;
using StandIn.Servers;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static InProcess;

// Issue: the menu's jobs, end to end (typed commands to the program; the paid purchase in-process).
public class MenuJobsTests
{
	/// <summary>
	/// Returns a client only once the log shows the png extension line and a further second has
	/// passed, so the menu is ready before any test clicks.
	/// </summary>
	static Client Menu(string dataDir = null)
	{
		var c = new Client(dataDir);
		c.WaitFor("[Log] Extension : png");
		c.Do("wait 1");
		return c;
	}

	static void Click(Client c, string name, double wait = 1)
	{
		// Later waits search only from this offset, so an echo left by an earlier step cannot
		// satisfy them.
		int from = c.Output.Length;
		// The trailing "wait 0" is a marker: the wait below looks for its echo, so the method
		// returns only after the click and the given delay have both been handled.
		c.Do($"click {name}\nwait {wait}\nwait 0", "clicked");
		// The timeout is the delay plus ten, so a 1.5 s wait gets 11.5.
		c.WaitFor("> wait 0", wait + 10, from);
	}

	static void Play(Client c)
	{
		// The nickname is typed first because Play is refused without one (see
		// PlayNeedsANicknameThenSavesItAndJoins).
		c.Send("type _nicknameInput Ann");
		Click(c, "_playBtn");
	}

	// A match left by its settings popup (Escape, then Exit).
	static void PlayAndLeave(Client c)
	{
		Play(c);
		c.WaitFor("GameServer Init Packet");
		// The two-second wait lets the match settle before Escape opens the settings popup that
		// holds _exitBtn.
		c.Do("wait 2\nkey escape\nwait 1");
		Click(c, "_exitBtn");
	}

	// A round that ends on the timer, past its RoundCompletePopup.
	static void PlayARound(Client c)
	{
		Play(c);
		// The 30 s timeout leaves room for a round shortened by --round-seconds.
		c.WaitFor("Set exit reason : round", 30);
		c.Do("wait 1");
		// The three-second delay after Continue gives the after-round panels time to appear before
		// the exit reason is awaited.
		Click(c, "_continueBtn", 3);
		c.WaitFor("Exit reason : round");
	}

	/// <summary>
	/// Reads the single human player under the store lock; Single throws if there is no such player
	/// or more than one.
	/// </summary>
	static PlayerRecord Me(StandInServers s) { lock (s.Store.Lock) return s.Store.Players.Values.Single(p => !p.IsBot); }

	/// <summary>
	/// Counts non-overlapping occurrences from the length lost when they are removed: "abab" with
	/// "ab" gives (4 - 0) / 2 = 2.
	/// </summary>
	static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

	[Fact]
	public void PanelsSlideInOverTheLobbyAndBackOrEscapeLeaves()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		// Sent without a wait, so the screen is read while the panel is still sliding in.
		c.Send("click _marketBtn");
		string sliding = c.Screen();
		Assert.DoesNotContain("_priceLabel", sliding); // PreInitPush parked the content off-screen
		c.Do("wait 1");
		string market = c.Screen();
		Assert.Contains("_priceLabel \"100\"", market); // Push brought it in
		Assert.Contains("BACK [button]", market);
		Assert.DoesNotContain("_playBtn", market);
		Click(c, "BACK");
		Assert.Contains("_playBtn [button]", c.Screen());
		Click(c, "SETTINGS", 1.5);
		Assert.Contains("_qualityBtn", c.Screen());
		c.Do("key escape\nwait 1");
		Assert.Contains("_playBtn [button]", c.Screen());
		c.Do("key escape\nwait 1");
		// A second Escape in the lobby opens the quit confirmation, and a third closes it again.
		Assert.Contains("_title \"Quit the game?\"", c.Screen());
		c.Do("key escape\nwait 1");
		string lobby = c.Screen();
		Assert.DoesNotContain("ConfirmPopup", lobby);
		Assert.Contains("_playBtn [button]", lobby);
	}

	[Fact]
	public void MarketShowsStatesBuysSelectsAndSendsShortCreditsToTheBank()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		Click(c, "_marketBtn");
		string first = c.Screen();
		Assert.Contains("_hintLabel \"Current\"\n    _selectBtn [button] {_selectedState}", first);
		// With 500 credits, the skins priced 100, 250 and 400 are affordable but not selected, so
		// three show the normal state.
		Assert.Equal(3, Count(first, "{_normalState}")); // 100, 250, 400 with 500 credits
		Click(c, "_selectBtn#4", 0.5);
		Click(c, "_confirmSkinBtn", 1.5);
		// Buying skin 4 (price 400) leaves 500 - 400 = 100, so the 250 skin turns locked.
		c.WaitFor("\"api\":\"market.buy\"");
		Assert.Contains("\"marketId\":\"4\"", c.Output);
		string bought = c.Screen();
		Assert.Contains("_moneyLabel \"100\"", bought);
		Assert.Contains("_hintLabel \"Bought\"", bought);
		Assert.Contains("_priceLabel \"250\"\n    _selectBtn [button] {_lockState}\n    _hintLabel \"Current\"\n    _selectBtn [button] {_selectedState}", bought);
		Click(c, "_selectBtn#1");
		// Selecting skin 1 is written to prefs.json as currentSkin.
		Assert.Contains("\"currentSkin\": 1", File.ReadAllText(Path.Combine(c.DataDir, "prefs.json")));
		// A drag from x 900 to x 300 turns to the second page, where all four skins cost more than
		// the 100 credits left.
		c.Do("touch 900 360\nmove 300 360\nrelease\nwait 1");
		string page2 = c.Screen();
		Assert.Equal(4, Count(page2, "{_lockState}"));
		// Selecting a locked skin leads to the bank, so the 1200 credits item shows.
		Click(c, "_selectBtn#1", 1.5);
		Assert.Contains("_amountLabel \"1200\"", c.Screen());
	}

	[Fact]
	public void BankListsItsItemsAndAnUnpaidPurchaseLeavesTheCredits()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		Click(c, "MONEY", 1.5);
		string bank = c.Screen();
		// Each bank item is checked as an exact run of labels in screen order, with an empty
		// description.
		foreach (var (t, a, p) in new[] { ("500", "500", "$0.99"), ("1200", "1200", "$1.99"), ("3000", "3000", "$2.99"), ("8000", "8000", "$3.99") })
			Assert.Contains($"_titleLabel \"{t} credits\"\n    _descriptionLabel \"\"\n    _amountLabel \"{a}\"\n    _priceLabel \"{p}\"", bank);
		Click(c, "_selectBtn#2", 0.3);
		Click(c, "_buyBtn", 1);
		// The store declines the payment, so the client sends no billing callback and the balance
		// stays at 500.
		c.WaitFor("PurchaseFailureReason: PaymentDeclined");
		Assert.DoesNotContain("billing.callback", c.Output);
		Assert.Contains("_moneyLabel \"500\"", c.Screen());
	}

	// The test's own pay switch needs the program in this process: the host's first scene, frames run here.
	[Fact]
	public void PaidPurchaseIsValidatedReportedAndCredited()
	{
		using var servers = StandIns.Start();
		InProcess.Start();
		// Polls until the menu button exists and the purchaser has a store controller, because
		// buying needs both.
		Until(() => Find<Button>("_playBtn") != null && PurchaserManager.Instance.StoreController != null);
		int before = LocalData.Instance.SoftCurrency;
		Press("MONEY");
		Run(1);
		var item = Find<UIBankItem>("BankItem3");
		Assert.True(EngineHost.Click(item.transform.Find("_selectBtn").GetComponent<Button>()));
		// Called before the buy click so that this one purchase is paid rather than declined.
		StandInStore.PayNextPurchase();
		Assert.True(EngineHost.Click(item.transform.Find("_buyBtn").GetComponent<Button>()));
		// Waits on any change to the balance; the assertion after it checks the exact 3000 rise.
		Until(() => LocalData.Instance.SoftCurrency != before);
		Assert.Equal(before + 3000, LocalData.Instance.SoftCurrency);
		string report;
		// Single requires exactly one billing callback among the requests the lobby received, read
		// under its lock.
		lock (servers.Lobby.Received) report = servers.Lobby.Received.Single(r => r.Contains("\"api\":\"billing.callback\""));
		Assert.Contains("\"bankId\":\"3\"", report);
		Assert.Contains("\"sku\":\"credits_3000\"", report);
		// The server's record must show the same new total as the client.
		Assert.Equal(before + 3000, Me(servers).Credits);
		// Clears the in-process state so the next test starts from a fresh world.
		InProcess.Clear();
	}

	[Fact]
	public void QuestsAskStatsAndListProgressRewardAndTheCountdown()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		// The offset makes sure the stats request found is the one sent after the quest button.
		int from = c.Output.Length;
		Click(c, "_questBtn", 1.5);
		c.WaitFor("\"api\":\"stats\"", 10, from);
		string s = c.Screen();
		// A new player has made no progress, so each quest shows 0 out of its target together with
		// its reward.
		foreach (var q in Me(servers).Quests)
			Assert.Contains($"_amountLabel \"+{q.Drop}\"\n    _conditionLabel \"0/{q.Target}\"", s);
		Assert.Matches("_nextQuestLabel \"Next quests in <color=#08d808ff>\\d\\d:\\d\\d:\\d\\d</color>\"", s);
	}

	// The next quest time from authorize has passed when the stats reply comes: no countdown runs.
	[Fact]
	public void QuestCountdownWhoseTimeHasPassedIsNotStarted()
	{
		using var servers = StandIns.Start();
		string data = Client.NewDataDir();
		File.WriteAllText(Path.Combine(data, "prefs.json"), "{\"uniqueId\":\"late-quests\"}");
		// The next quest time is three seconds ahead; after "wait 3" it has passed by the time the
		// stats reply arrives.
		lock (servers.Store.Lock) servers.Store.NewPlayer("late-quests").QuestsNextTime = Store.NowMs + 3000;
		using var c = Menu(data);
		c.Do("wait 3");
		Click(c, "_questBtn", 1.5);
		c.WaitFor("[Warning] Please update local quest time");
		Assert.Contains("_nextQuestLabel \"\"", c.Screen());
	}

	// Every quest claimed: the "all done" countdown runs once, however many stats replies come.
	[Fact]
	public void AllQuestsDoneCountdownRunsOnceAcrossStatsReplies()
	{
		using var servers = StandIns.Start();
		string data = Client.NewDataDir();
		File.WriteAllText(Path.Combine(data, "prefs.json"), "{\"uniqueId\":\"all-done\"}");
		// With no quests left and the next batch an hour away, the panel shows the "all done"
		// countdown.
		lock (servers.Store.Lock) { var p = servers.Store.NewPlayer("all-done"); p.Quests.Clear(); p.QuestsNextTime = Store.NowMs + 3_600_000; }
		using var c = Menu(data);
		Click(c, "_questBtn", 1.5);
		Click(c, "BACK");
		// Opening the panel a second time brings a second stats reply.
		Click(c, "_questBtn", 1.5);
		TimeSpan Left() => TimeSpan.Parse(Regex.Match(c.Screen(), "_nextQuestDoneLabel \"All quests done. New in <color=#08d808ff>([\\d:]+)<").Groups[1].Value);
		var first = Left();
		c.Do("wait 3");
		// Over three seconds a single countdown drops about 3 s; two countdowns running at once
		// would drop about 6 s and fail the 2 to 4 range.
		Assert.InRange((first - Left()).TotalSeconds, 2, 4);
	}

	[Fact]
	public void StatisticsShowsTotalsAndTopPagesOnTwoTabs()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		Click(c, "_statsBtn", 1.5);
		c.WaitFor("\"api\":\"top\"");
		string me = c.Screen();
		Assert.Contains("_gamesLabel \"0\"", me);
		Assert.Contains("_userStatsBtn [button, off] {onState}", me);
		Click(c, "_bestRateBtn");
		string top = c.Screen();
		// The top list is ordered by rank; "Orbit" is expected at rank 1 with rating 320.
		Assert.Contains("_rateIndexLabel \"1\"\n    _nicknameLabel \"Orbit\"\n    _rateLabel \"320\"\n    _weighScoreLabel \"220\"", top);
		Assert.DoesNotContain("_gamesLabel", top);
		// Five entries make one page, so the drag below shows rank 6 first.
		Assert.Equal(5, Count(top, "_rateIndexLabel"));
		c.Do("touch 900 360\nmove 300 360\nrelease\nwait 1");
		Assert.Contains("_rateIndexLabel \"6\"\n    _nicknameLabel \"Quark\"", c.Screen());
		Click(c, "_userStatsBtn");
		Assert.Contains("_gamesLabel \"0\"", c.Screen());
	}

	[Fact]
	public void SettingsAreSavedAndSurviveARestart()
	{
		using var servers = StandIns.Start();
		string data;
		using (var c = Menu())
		{
			data = c.DataDir;
			Click(c, "SETTINGS", 1.5);
			// Both settings buttons start on.
			Assert.Contains("_musicBtn [button] {onState1, onState2}", c.Screen());
			Click(c, "_musicBtn", 0.5);
			Click(c, "_qualityBtn", 0.5);
		}
		// prefs.json is read only after the first client has been disposed.
		string prefs = File.ReadAllText(Path.Combine(data, "prefs.json"));
		Assert.Contains("\"music_enable\": 0", prefs);
		Assert.Contains("\"high_quality\": 0", prefs);
		using var again = Menu(data);
		Click(again, "SETTINGS", 1.5);
		string s = again.Screen();
		// Sound was not touched, so it stays on while music and quality come back off.
		Assert.Contains("_soundBtn [button] {onState1, onState2}", s);
		Assert.Contains("_musicBtn [button] {offState1, offState2}", s);
		Assert.Contains("_qualityBtn [button] {offState}", s);
	}

	[Fact]
	public void PlayNeedsANicknameThenSavesItAndJoins()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		Click(c, "_playBtn");
		// Without a nickname, Play sends no join request.
		Assert.DoesNotContain("\"api\":\"join\"", c.Output);
		Play(c);
		c.WaitFor("\"api\":\"join\"");
		Assert.Contains("\"nickname\":\"Ann\"", c.Output);
		Assert.Contains("\"nickname\": \"Ann\"", File.ReadAllText(Path.Combine(c.DataDir, "prefs.json")));
	}

	// A wish exit whose stats list completed quests: Apply claims each, the credits rise once by the total.
	[Fact]
	public void CompletedQuestsAreClaimedAfterAMatch()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		int total;
		// Each quest is made complete on the server, and total is the sum of their rewards, both
		// read under the store lock.
		lock (servers.Store.Lock) { foreach (var q in Me(servers).Quests) q.Current = q.Target; total = Me(servers).Quests.Sum(q => q.Drop); }
		PlayAndLeave(c);
		c.WaitFor("Exit reason : wish");
		c.Do("wait 1.5");
		string panel = c.Screen();
		Assert.True(3 == Count(panel, "_descriptionLabel"), panel);
		Click(c, "_applyBtn", 2);
		// Apply sends one complete request per quest, three in all.
		Assert.Equal(3, Count(c.Output, "\"api\":\"dailyQuests.complete\""));
		string stats = c.Screen();
		Assert.Contains("MatchStatsPanel", stats);
		Click(c, "_backBtn", 1.5);
		// The balance rises once by the summed reward from the starting 500.
		Assert.Contains($"_moneyLabel \"{500 + total}\"", c.Screen());
	}

	// A round that ends on the timer: RoundCompletePopup, then MatchStats and RoundOver with Quests, Exit and Play.
	[Fact]
	public void RoundOverPanelFollowsARoundWithQuestsExitAndPlay()
	{
		// Eight-second rounds let PlayARound's 30 s wait see the round end on the timer.
		using var servers = StandIns.Start("--round-seconds", "8");
		using var c = Menu();
		PlayARound(c);
		c.Do("wait 1");
		string round = c.Screen();
		Assert.Contains("RoundOverPanel", round);
		Assert.Contains("_ratingGainedLabel \"+", round);
		// The button name is prefixed with its panel because _questBtn also exists in the lobby.
		Click(c, "RoundOverPanel(Clone)/_questBtn", 1.5);
		Assert.Contains("_conditionLabel", c.Screen());
		Click(c, "BACK");
		Click(c, "RoundOverPanel(Clone)/_exitBtn");
		Assert.DoesNotContain("RoundOverPanel", c.Screen());
	}

	[Fact]
	public void PlayFromTheRoundOverPanelJoinsAgain()
	{
		using var servers = StandIns.Start("--round-seconds", "8");
		using var c = Menu();
		PlayARound(c);
		int from = c.Output.Length;
		Click(c, "RoundOverPanel(Clone)/_playBtn");
		// Waiting from the offset ensures the join found is a new one, not the earlier one.
		c.WaitFor("\"api\":\"join\"", 10, from);
	}

	// After a match of a player past the tutorial: the banner is fetched, shown (ad view), clicked (ad click).
	[Fact]
	public void AdBannerIsShownAfterAMatchAndReportsViewAndClick()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		// The banner is only expected for a player past the tutorial.
		lock (servers.Store.Lock) Me(servers).TutorialDone = true;
		PlayAndLeave(c);
		c.WaitFor("\"action\":\"view\"");
		Assert.True(File.Exists(Path.Combine(c.DataDir, "adForgeBanner.png")));
		c.Do("wait 1");
		Assert.Contains("_bannerBtn [button]", c.Screen());
		Click(c, "_bannerBtn");
		c.WaitFor("\"action\":\"click\"");
		string s = c.Screen();
		Assert.DoesNotContain("AdPopup", s);
		Assert.Contains("Panel(Clone)", s); // back to the after-match panels
		Assert.Contains("\"clicks\":1", c.Output);
	}

	// A lobby error reply (the server's balance is short) shows the error alert.
	[Fact]
	public void LobbyErrorReplyShowsTheErrorAlert()
	{
		using var servers = StandIns.Start();
		using var c = Menu();
		// Only the server's balance is lowered; the client still shows 500, so it lets the 250
		// skin be bought and the server refuses it.
		lock (servers.Store.Lock) Me(servers).Credits = 50;
		Click(c, "_marketBtn");
		Click(c, "_selectBtn#2", 0.5);
		Click(c, "_confirmSkinBtn", 1.5);
		c.WaitFor("NotEnoughCredits");
		string s = c.Screen();
		Assert.Contains("AlertPopup(Clone)", s);
		Assert.Contains("\"Error\"", s);
		Assert.Contains("_moneyLabel \"500\"", s);
	}
}
