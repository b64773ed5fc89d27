/*
 * Checks start-up against the lobby servers: the first start registers, a later start reuses the
 * saved platform id, authorize can redirect to a second host, a lost lobby is retried, a too-low
 * client version is stopped by an update alert, and Escape in the lobby asks before quitting. The
 * client's log is read in order through the offsets WaitFor returns.
 */
using System.Diagnostics;
using Xunit;

// Issue: the start, the lobby stand-in, and start-up to the menu.
public class StartUpTests
{
	const string Register = "\"api\":\"register\"";

	/// <summary>
	/// Both markers are needed: the menu scene entered and the png extension line, which Menu in
	/// MenuJobsTests also waits for.
	/// </summary>
	static void WaitForMenu(Client client) { client.WaitFor("MenuScene_OnEnter"); client.WaitFor("[Log] Extension"); }

	[Fact]
	public void FirstStartRegistersAndReachesTheLobby()
	{
		// The client starts before the servers, so the loading overlay stays up while it connects.
		using var client = new Client();
		client.WaitFor("Lobby. Connect.");
		Assert.Contains("_splashPanel", client.Screen());
		// The servers start only after the client has logged its first connect attempt.
		using var servers = StandIns.Start();
		WaitForMenu(client);
		string log = client.Output;
		foreach (var api in new[] { Register, "\"api\":\"authorize\"", "\"api\":\"session\"", "\"api\":\"lib\"" })
			Assert.Contains(api, log);
		string screen = client.Screen();
		Assert.DoesNotContain("_splashPanel", screen);
		foreach (var item in new[] { "_moneyLabel \"500\"", "_ratingLabel \"0\"", "_nicknameInput [input:", "_marketBtn [button]", "_statsBtn [button]", "_questBtn [button]", "_playBtn [button]", "SETTINGS [button]" })
			Assert.Contains(item, screen);
	}

	[Fact]
	public void SecondStartKeepsThePlatformIdAndSendsNoRegister()
	{
		using var servers = StandIns.Start();
		string dataDir;
		using (var first = new Client())
		{
			WaitForMenu(first);
			Assert.Contains(Register, first.Output);
			dataDir = first.DataDir;
		}
		using var second = new Client(dataDir);
		WaitForMenu(second);
		Assert.DoesNotContain(Register, second.Output);
		// The saved data directory keeps the platform id, so authorize carries it and no register
		// is sent.
		Assert.Contains("\"api\":\"authorize\",\"project\":\"neon-and\",\"authvars\":{\"platformId\":\"standin-", second.Output);
	}

	[Fact]
	public void RedirectedAuthorizeReachesTheMenuThroughTheSecondLobby()
	{
		using var servers = StandIns.Start("--redirect", "dev1.game-server.example");
		using var client = new Client();
		// Each wait starts at the previous match, which proves the order: redirect, connect to the
		// second host, then the request and the lib reply.
		int redirect = client.WaitFor("\"redirect\":{\"project\":\"neon-and\",\"host\":\"dev1.game-server.example\"");
		int connect = client.WaitFor("Lobby. Connect. Host : dev1.game-server.example", 10, redirect);
		client.WaitFor("\"pid\":2,\"requestId\":101", 10, connect);
		int lib = client.WaitFor("<---- {\"requestId\":104", 10, connect);
		WaitForMenu(client);
		// The first log line of the lib reply must name the redirected host.
		Assert.Contains("\"host\":\"dev1.game-server.example\"", client.Output.Substring(lib).Split('\n')[0]);
	}

	[Fact]
	public void LobbyLostInTheMenuShowsTheOverlayRetriesAndReconnects()
	{
		using var servers = StandIns.Start();
		using var client = new Client();
		WaitForMenu(client);
		// Stopping the servers drops the lobby while the client is in the menu.
		servers.Dispose();
		int lost = client.WaitFor("Lobby. OnDisconnected.");
		int first = client.WaitFor("Lobby. Connect. Host : web6.game-server.example", 10, lost);
		var clock = Stopwatch.StartNew();
		Assert.Contains("_descriptionLabel \"Connecting to the lobby\"", client.Screen());
		// lobbyReconnectTime is 3 s in the stand-in's lib.
		int retry = client.WaitFor("Lobby server reconnect Host web6.game-server.example", 10, first + 1);
		// The range of 2.5 to 4 s allows for timing jitter around the 3 s reconnect time.
		Assert.InRange(clock.Elapsed.TotalSeconds, 2.5, 4);
		using var again = StandIns.Start();
		client.WaitFor("Lobby OnConnected.", 10, retry);
		Assert.DoesNotContain("_splashPanel", client.Screen());
	}

	[Fact]
	public void RequiredVersionAboveTheClientsShowsTheUpdateAlert()
	{
		using var servers = StandIns.Start("--android-version", "999");
		using var client = new Client();
		client.WaitFor("Server version : 999");
		string alert = "_title \"Update\"";
		Assert.Contains(alert, client.Screen());
		client.Send("key escape");
		client.Send("wait 0.5");
		// Escape leaves the update alert in place; only OK goes on, and it opens the store page.
		Assert.Contains(alert, client.Screen());
		client.Do("click _okBtn", "clicked");
		client.WaitFor("Application.OpenURL: market://details?id=com.example.neon");
	}

	[Fact]
	public void EscapeInTheLobbyAsksToQuitCancelClosesConfirmEnds()
	{
		using var servers = StandIns.Start();
		using var client = new Client();
		WaitForMenu(client);
		string confirm = "_title \"Quit the game?\"";
		client.Send("key escape");
		client.Send("wait 0.5");
		Assert.Contains(confirm, client.Screen());
		client.Do("click _cancelBtn", "clicked");
		client.Send("wait 1");
		Assert.DoesNotContain(confirm, client.Screen());
		client.Send("key escape");
		client.Send("wait 0.5");
		Assert.Contains(confirm, client.Screen());
		client.Do("click _okBtn", "clicked");
		// Confirming the quit must end the client process within five seconds.
		Assert.True(client.Exited(5));
	}
}
