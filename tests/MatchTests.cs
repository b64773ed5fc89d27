using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Game;
using Game.Actors;
using Game.Buffs;
using Game.Match;
using Game.Network;
using Game.User;
using Game.Vfx;
using Garmerel.Network;
using Garmerel.Utils;
using StandIn.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InProcess;

// Issue: a match end to end. Jobs run the program as users do (host/ as a child process), or the
// same program in the test process (host/'s first scene and scene builders, frames in real time)
// where the match's objects must be read; the stand-in servers answer over real sockets.
public class MatchTests : IDisposable
{
    StandInServers _servers;
    StringWriter _log;
    TextWriter _logWriter; // the synchronized writer locks itself; Log reads under the same lock
    bool _noob, _noBundle;
    string Log { get { lock (_logWriter) return _log.ToString(); } }
    readonly TextWriter _stdout = Console.Out;

    public void Dispose()
    {
        Console.SetOut(_stdout);
        _servers?.Dispose();
        if (_log != null) InProcess.Clear();
    }

    [Fact]
    public void JoinLoadsTheLevelConnectsAndShowsTheHud()
    {
        using var servers = StandIns.Start();
        using var c = Client.Joined();
        foreach (var line in new[] { "\"api\":\"join\"", "Scene bundle is loaded : Arena", "\"api\":\"connect\"", "GameServer Init Packet" })
            c.WaitFor(line);
        string a = c.Screen();
        Thread.Sleep(2100);
        string b = c.Screen();
        Assert.Contains("_nicknameLabel \"Tester\"", a);
        Assert.Matches("massLabel \"\\d+g\"", a);
        string Timer(string s) => s.Split('\n').First(l => l.Contains("levelLifetimeLabel"));
        Assert.Matches("\"0[23]:\\d\\d\"", Timer(a));
        Assert.True(string.CompareOrdinal(Timer(b), Timer(a)) < 0, Timer(a) + " then " + Timer(b));
    }

    // The round's timer: cmd 10, stats, RoundCompletePopup with the place, then RoundOverPanel.
    [Fact]
    public void RoundEndShowsRoundCompleteThenRoundOver()
    {
        using var servers = StandIns.Start("--round-seconds", "8");
        using var c = Client.Joined();
        c.WaitFor("Set exit reason : round", 20);
        c.Do("wait 1");
        string popup = c.Screen();
        Assert.Contains("RoundCompletePopup(Clone)", popup);
        Assert.Matches("_leaderboardLabel \"[1-6]\"", popup);
        c.Do("click _continueBtn", "clicked");
        c.WaitFor("Exit reason : round", 10);
        c.Do("wait 1");
        Assert.Matches("RoundOverPanel\\(Clone\\)[\\s\\S]*_learedboardPositionLabel \"[1-6]\"[\\s\\S]*_ratingGainedLabel \"\\+\\d+\"", c.Screen());
    }

    // The game server hangs (process stopped): four seconds without a TCP command, the alert, the menu.
    [Fact]
    public void SilentGameServerShowsTheAlertAndReturnsToTheMenu()
    {
        var servers = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Servers.dll")) { RedirectStandardOutput = true });
        try
        {
            Thread.Sleep(2000);
            using var c = Client.Joined();
            c.WaitFor("Ping ok", 10);
            Process.Start("kill", "-STOP " + servers.Id).WaitForExit();
            var stopped = Stopwatch.StartNew();
            int at = c.WaitFor("Level controller tcp timeout", 15);
            Assert.InRange(stopped.Elapsed.TotalSeconds, 2, 8);
            c.WaitFor("MenuScene_OnEnter", 10, at);
            Assert.Contains("_description \"The server is not answering\"", c.Screen());
        }
        finally
        {
            Process.Start("kill", "-CONT " + servers.Id).WaitForExit();
            servers.Kill();
        }
    }

    // ---- in the test process: the match's own objects ----

    static Game.Level.LevelController Level => FastSingleton<GMatch>.Instance.levelController;

    void StartMatch(params string[] options)
    {
        _log = new StringWriter();
        Console.SetOut(_logWriter = TextWriter.Synchronized(_log));
        _servers = StandIns.Start(options);
        InProcess.Start();
        Until(() => Find<Button>("_playBtn") != null && Log.Contains("Market panel pages"));
        if (!_noob) lock (_servers.Store.Lock) foreach (var p in _servers.Store.Players.Values) p.TutorialDone = true;
        if (_noBundle) _servers.Store.BundleFile = "gone.unity3d"; // the library still names arena.unity3d
        Find<InputField>("_nicknameInput").text = "Tester";
        Press("_playBtn");
        if (!_noBundle) Until(() => Level?.LocalPlayer != null);
    }

    // A level bundle that can't be downloaded leaves the match loading: no scene is loaded for it.
    [Fact]
    public void AMissingLevelBundleLeavesTheMatchLoading()
    {
        _noBundle = true;
        StartMatch();
        Until(() => Log.Contains("SCENE BUNDLE IS NULL"), 15);
        Run(1);
        Assert.DoesNotContain("[Exception]", Log);
        Assert.Null(Level.LocalPlayer);
    }

    // A new player (isNoob): a shield through the tutorial's three steps, tutorial.done, wish.
    [Fact]
    public void TutorialStepsThenTutorialDoneAndTheMatchEnds()
    {
        _noob = true;
        StartMatch();
        var shield = Level.LocalPlayer.GetComponentsInChildren<ShieldEffect>(true).Single();
        Assert.True(Level.LocalPlayer.CurrentBuff == EBuff.Shield && shield.gameObject.activeInHierarchy);
        Until(() => Log.Contains("Turn left task"));
        var (left, right) = (new Vector2(100, 360), new Vector2(1200, 360));
        foreach (var (touch, next) in new[] { (new[] { left }, "Turn right task"), (new[] { right }, "Acceleration task"), (new[] { right, left }, "Eat task") })
        {
            EngineHost.SetTouches(touch);
            Until(() => Log.Contains(next), 10);
            EngineHost.SetTouches();
        }
        Assert.True(shield.gameObject.activeInHierarchy);
        Until(() => Log.Contains("\"api\":\"tutorial.done\""), 30);
        Until(() => Log.Split("Set exit reason : wish") is { Length: 2 } p && p[1].Contains("MenuScene_OnEnter"), 10);
        Assert.Equal("wish", _servers.Game.Matches.Single().Reason);
    }

    // Settings popup by Escape, its sound toggle, Exit: GPDropServer, wish, the menu, no lose sound.
    [Fact]
    public void SettingsExitSendsDropServerAndEndsAsWish()
    {
        StartMatch();
        EngineHost.PressKey(KeyCode.Escape);
        Press("_soundBtn");
        string Icons() => string.Join(",", Find<Button>("_soundBtn").GetComponentsInChildren<Image>().Select(i => i.sprite?.name));
        Until(() => !LocalData.Instance.SoundEnable && Icons().Contains("offState1"), 3);
        Press("_soundBtn");
        Until(() => LocalData.Instance.SoundEnable && Icons().Contains("onState1"), 3);
        var sfx = Game.Managers.AudioManager.Instance.sfxSource;
        var played = new HashSet<string>();
        Press("_exitBtn");
        Until(() => Log.Contains("Exit reason : wish"), 15, () => played.Add(sfx.clip?.name));
        Assert.Contains("game <- GPDropServer", Log);
        Assert.Equal("wish", _servers.Game.Matches.Single().Reason);
        Assert.DoesNotContain("lose", played);
        Until(() => Find<Text>("_mealsLabel") != null || All<QuestCompletePanel>().Length > 0, 5); // MatchStatsPanel, or quests over it
    }

    // Each minimap marker sits at a meal's ground offset from the player (a map unit per metre).
    static bool MinimapAround(Player me)
    {
        var d = All<Game.Pawns.Meal>().Select(m => m.transform.position - me.transform.position).ToList();
        var icons = All<Image>().Where(i => i.transform.parent == Level.uiGameController.mapController.transform).Select(i => i.transform.localPosition).ToList();
        return icons.Count > 20 && icons.All(i => d.Any(o => Math.Abs(o.x - i.x) + Math.Abs(o.z - i.y) < 0.5f));
    }

    // Holding the left zone turns the player: GPTurn goes out and the synced position bends to -x
    // (the start runs straight along +z); two fingers send GPControl 0x10, lifting them 0x00. The
    // other players move, and the minimap stays centred on the player.
    [Fact]
    public void SideZonesTurnThePlayerAndTwoFingersAccelerate()
    {
        StartMatch();
        var me = Level.LocalPlayer;
        Run(1);
        Until(() => MinimapAround(me), 2);
        var others = All<Player>().Where(p => p != me).ToDictionary(p => p, p => p.transform.position);
        var p0 = me.transform.position;
        EngineHost.SetTouches(new Vector2(100, 360));
        Run(0.75);
        EngineHost.SetTouches();
        Run(2);
        var p1 = me.transform.position;
        Assert.True(me.TargetYAngle < -45, "yaw " + me.TargetYAngle);
        Assert.True(p1.x < p0.x - 2 && Math.Abs(p0.x) < 0.5, $"{p0} then {p1}");
        Assert.Contains("game <- GPTurn", Log);
        Until(() => MinimapAround(me), 2);
        Assert.True(others.Count >= 4 && others.All(o => !o.Key.gameObject.activeSelf || (o.Key.transform.position - o.Value).magnitude > 1));
        Assert.Equal(0, Level.uiGameController.accelerationPanel.anchoredPosition.x); // slid in with the HUD
        EngineHost.SetTouches(new Vector2(1200, 360), new Vector2(100, 360));
        Until(() => Log.Contains("GPControl mask 0x10"), 5);
        // While both fingers accelerate, the second steers: moved right of where it went down, right.
        float yaw = me.TargetYAngle;
        EngineHost.SetTouches(new Vector2(1200, 360), new Vector2(400, 360));
        Run(0.3);
        Assert.True(me.TargetYAngle > yaw + 5, $"yaw {yaw} then {me.TargetYAngle}");
        EngineHost.SetTouches();
        Until(() => Log.LastIndexOf("GPControl mask 0x00") > Log.IndexOf("GPControl mask 0x10"), 5);
    }

    // The start's line of meals (magnet, shield, spikes, stealth, mass between energy ones): the
    // HUD mass rises, each boost shows its panel and the player carries its effect; the magnet
    // pulls meals with a beam; the stealth material is on the ball while stealthed; effects end.
    // Another player (cmd 1) that takes a stealth meal (cmd 6) is hidden from us: ball, trail, name.
    [Fact]
    public void MealsRaiseTheMassAndEachBoostIsShownAndCarried()
    {
        StartMatch("--bots", "0", "--meals", "10");
        var me = Level.LocalPlayer;
        var ui = Level.uiGameController;
        var labels = new HashSet<string>();
        var buffs = new HashSet<EBuff>();
        bool beam = false, stealthMaterial = false;
        var renderer = me.ball.GetComponent<MeshRenderer>();
        Cmd((byte)1, (sbyte)50, 1f, 1f, (ushort)5, "Shade"u8.ToArray(), (ushort)9, 0xFF0000u, (byte)0, 4f, 4f, 1f);
        var other = All<Player>().Single(p => p.data.id == 50);
        var otherBall = other.ball.GetComponent<MeshRenderer>();
        Run(0.3);
        Assert.True(otherBall.enabled && other.trailMiddle.enabled && other.uiNicknameItem.transform.position.x < 9000);
        Cmd((byte)6, (sbyte)50, (sbyte)EBuff.Stealth);
        Run(0.3);
        Assert.True(!otherBall.enabled && !other.trailMiddle.enabled && other.uiNicknameItem.transform.position.x == 9999);
        Run(6.4, () =>
        {
            if (ui.boostsPanel.activeSelf) labels.Add(ui.boostLabel.text + " " + (ui.boostTimeImage.fillAmount < 1));
            buffs.Add(me.CurrentBuff);
            beam |= EngineHost.Roots.Any(r => r.activeSelf && r.GetComponent<MagnetBeamFx>() is { } fx && fx.beam.gameObject.activeSelf);
            stealthMaterial |= me.CurrentBuff == EBuff.Stealth && renderer.material.name.Contains("stealth", StringComparison.OrdinalIgnoreCase);
        });
        Assert.True(int.Parse(ui.massLabel.text.TrimEnd('g')) > 50, ui.massLabel.text);
        Assert.Subset(buffs, new HashSet<EBuff> { EBuff.Magnet, EBuff.Shield, EBuff.Spikes, EBuff.Stealth, EBuff.Mass });
        foreach (var name in new[] { "MAGNET True", "SHIELD True", "SPIKES True", "STEALTH True", "GIRIA True" })
            Assert.Contains(name, labels);
        Assert.True(beam && stealthMaterial);
        Run(10);
        Assert.False(ui.boostsPanel.activeSelf);
        Assert.Equal("", string.Join(",", me.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b is IBuffEffect<Player> and not StealthEffect && b.gameObject.activeSelf).Select(b => b.name)));
        Assert.DoesNotContain("stealth", renderer.material.name, StringComparison.OrdinalIgnoreCase);
        Assert.True(otherBall.enabled && other.trailMiddle.enabled);
    }

    // A boost the server ends (None) and gives again while its effect still runs lasts its whole
    // duration (8 s) from the second pickup: other players' magnet, stealth and spikes.
    [Fact]
    public void ABoostTakenAgainLastsItsWholeDurationFromThen()
    {
        StartMatch("--bots", "0");
        var boosts = new[] { (50, EBuff.Magnet), (51, EBuff.Stealth), (52, EBuff.Spikes) };
        foreach (var (id, _) in boosts) Cmd((byte)1, (sbyte)id, 1f, 1f, (ushort)5, "Other"u8.ToArray(), (ushort)9, 0xFF0000u, (byte)0, id - 40f, 4f, 1f);
        Player Other(int id) => All<Player>().Single(p => p.data.id == id);
        foreach (var (id, b) in boosts) Cmd((byte)6, (sbyte)id, (sbyte)b);
        Run(5);
        foreach (var (id, b) in boosts) { Cmd((byte)6, (sbyte)id, (sbyte)EBuff.None); Cmd((byte)6, (sbyte)id, (sbyte)b); }
        Run(4);
        Assert.True(Other(50).GetComponentsInChildren<MagnetEffect>(true).Single().gameObject.activeSelf);
        Assert.False(Other(51).ball.GetComponent<MeshRenderer>().enabled);
        Assert.True(Other(52).GetComponentsInChildren<SpikesEffect>(true).Single().gameObject.activeSelf);
    }

    // After a round the result panels, pushed without a right turn, are closed by Escape without
    // turning the menu's skybox back; a second stats reply leaves the round-over rows in place.
    [Fact]
    public void ResultPanelsClosedByEscapeLeaveTheSkyboxAtRest()
    {
        StartMatch("--round-seconds", "6", "--bots", "0");
        Until(() => Log.Contains("Set exit reason : round"), 20);
        Press("_continueBtn");
        Until(() => All<RoundOverPanel>().Any(p => p.gameObject.activeInHierarchy), 10);
        Run(1.5);
        var row = All<RoundOverPanel>().Single().RateItems[0].transform;
        float y = row.localPosition.y;
        int replies = 0;
        Game.Managers.EventManager.OnStatsResponse += _ => replies++;
        Game.Managers.NetworkClientManager.Instance.StatsOnMasterServer();
        Until(() => replies > 0, 10);
        Run(0.3);
        Assert.Equal(y, row.localPosition.y);
        bool Results() => All<Game.UI.Panel>().Any(p => p.gameObject.activeInHierarchy && p is MatchStatsPanel or QuestCompletePanel or RoundOverPanel);
        for (int i = 0; i < 5 && Results(); i++)
        {
            EngineHost.PressKey(KeyCode.Escape);
            Run(1.6);
        }
        Assert.False(Results());
        Assert.Equal(180f, RenderSettings.skybox.GetFloat("_Rotation"));
    }

    // ---- the rules the match rests on, fed as packets with the GP* layouts ----

    static void Cmd(params object[] fields)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        foreach (var f in fields)
            switch (f)
            {
                case byte b: w.Write(b); break;
                case sbyte s: w.Write(s); break;
                case ushort u: w.Write(u); break;
                case byte[] a: w.Write(a); break;
                case uint u: w.Write(u); break;
                case float x: w.Write(x); break;
            }
        var p = NetPool.Instance.CreatePacket();
        p.LittleEndian = true;
        p.WriteBytes(ms.ToArray());
        p.Position = 0;
        Level.ExecuteCmd(p, EPacketType.Udp);
    }

    // Sync (7) and tick (8) share one counter: a packet not newer than the last is dropped whole;
    // a tick's deltas f(v) = sign·(|v|/126)²·1.1 go onto the last synced end, with y and z swapped.
    [Fact]
    public void StaleSyncAndTickAreDroppedAndTickDeltasAddToTheLastSyncedEnd()
    {
        StartMatch();
        var me = Level.LocalPlayer;
        Cmd((byte)7, 1_000_000u, 60_000u, (byte)1, (sbyte)(me.data.id | 0x80), 5f, 6f, 0.5f);
        Assert.Equal(new Vector3(5, 0.5f, 6), me.SyncEndPos);
        Cmd((byte)8, 1_000_001u, (byte)1, (sbyte)me.data.id, (sbyte)126, (sbyte)-63, (sbyte)0);
        Assert.Equal(6.1f, me.SyncEndPos.x, 4);
        Assert.Equal(6f - 0.275f, me.SyncEndPos.z, 4);
        Cmd((byte)7, 1_000_001u, 1000u, (byte)1, (sbyte)me.data.id, 0f, 0f, 0f);
        Cmd((byte)8, 999u, (byte)1, (sbyte)me.data.id, (sbyte)126, (sbyte)126, (sbyte)126);
        Assert.Equal(6.1f, me.SyncEndPos.x, 4);
        Assert.Equal(1, LocalData.Instance.ArenaLifeTime.Minute);
        Until(() => Level.uiGameController.levelLifetimeLabel.text == "00:59", 3); // the HUD clock goes on past 01:00
    }

    // cmd 11 shows sparks and the clash sound only when |r1 + r2 − distance| < 1 (balls just
    // touching; apart or deeply overlapping gives nothing).
    [Fact]
    public void CollisionSparksOnlyWhenTheSurfacesAreWithinOneUnit()
    {
        StartMatch();
        var me = Level.LocalPlayer;
        var other = EngineHost.Roots.Select(r => r.GetComponent<Player>()).First(p => p != null && p != me && p.gameObject.activeSelf);
        int Sparks() => EngineHost.Roots.Sum(r => r.GetComponentsInChildren<ParticleSystem>().Count(s => s.gameObject.activeInHierarchy));
        var sfx = Game.Managers.AudioManager.Instance.sfxSource;
        foreach (var (gap, shown) in new[] { (0.9f, true), (-0.5f, true), (1.1f, false), (3f, false) })
        {
            Run(0.7);
            int before = Sparks();
            sfx.clip = null;
            float sum = (me.transform.localScale.x + other.transform.localScale.x) / 2;
            other.transform.position = me.transform.position + new Vector3(sum + gap, 0, 0);
            Cmd((byte)11, (sbyte)me.data.id, (sbyte)other.data.id);
            Assert.Equal((shown, shown), (Sparks() > before, sfx.clip?.name == "clash_balls"));
        }
    }

    // The place stored for the result is the local player's rank by mass in the leaderboard; a
    // match ended by the server plays the lose sound.
    [Fact]
    public void ResultPlaceIsTheRankByMassInTheLeaderboard()
    {
        StartMatch();
        Run(2.5);
        var players = EngineHost.Roots.Select(r => r.GetComponent<Player>()).Where(p => p != null && p.gameObject.activeSelf).ToList();
        var me = Level.LocalPlayer;
        // A player who leaves (cmd 2) is gone from the leaderboard at its next refresh, its row emptied.
        var gone = players.First(p => p != me);
        string goneName = gone.data.nickname;
        Cmd((byte)2, (byte)gone.data.id);
        players.Remove(gone);
        Run(2.2);
        var names = Level.uiGameController.leaderboardPanel.Items.Select(i => i.transform.Find("_nicknameLabel").GetComponent<Text>().text).ToList();
        Assert.DoesNotContain(goneName, names);
        Assert.Equal(players.Count, names.Count(n => n.Length > 0));
        foreach (var p in players) Cmd((byte)5, (sbyte)p.data.id, p == me ? 2.5f : 1f + p.data.id, 1f);
        Cmd((byte)10);
        Assert.Equal("lose", Game.Managers.AudioManager.Instance.sfxSource.clip?.name); // not left by Exit
        Until(() => Log.Contains("Set exit reason"), 10);
        Assert.Equal(players.Count, LocalData.Instance.LastGameLeaderboardPosition);
    }
}
