using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Game;
using Game.Actors;
using Game.Fsms;
using Game.Level;
using Game.Managers;
using Game.Match;
using Game.Network.RuntimeData;
using Game.Network.SerializableData;
using Game.UI;
using Game.User;
using Game.Vfx;
using Garmerel.Native.Crossplatform;
using Garmerel.Utils;
using UnityEngine;
using Utils.Optimizations;
using Xunit;
using static InProcess;

// The rules the jobs rest on (Fsm, LocalData, EventManager, NetworkClientManager, GameThreadManager,
// ObjectPool) through the classes that use them. The lobby is the test's own listener on localhost
// (no stand-in listens there); each test starts from InProcess.Clear (a fresh data folder).
public class CoreRulesTests : IDisposable
{
    const string LobbyHost = "localhost";
    const string AuthorizeReply = "{\"requestId\":101,\"response\":{\"user\":{\"sessionId\":4,\"currency\":{\"credits\":250},\"skins\":[3,5]," +
        "\"rating\":12.5,\"dailyQuests\":{\"nextTime\":1700000000000,\"quests\":[{\"type\":\"eat\"}],\"completed\":[]}}}}";
    readonly List<string> _errors = new(); // exceptions the engine caught and logged
    TcpListener _lobby;
    TcpClient _client;

    public CoreRulesTests()
    {
        InProcess.Clear();
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        if (_lobby != null)
        {
            NetworkClientManager.Instance.LobbyServer.Disconnect();
            NetworkClientManager.Instance.LobbyServer.Update();
            _client?.Close();
            _lobby.Stop();
        }
        InProcess.Clear();
        Assert.Empty(_errors);
    }

    // GameThreadManager enters LoadScene at start, which connects to HOST_PROD; a change runs
    // LoadScene_OnExit (the authorize handler goes) and MenuScene_OnEnter (the "Menu" scene loads);
    // an unforced change to the current state does nothing, a forced one enters it again.
    [Fact]
    public void GameFsmStartsInLoadSceneAndChangesToMenuScene()
    {
        int menuLoads = 0;
        EngineHost.RegisterScene("Menu", () => menuLoads++);
        var game = StartGame();
        Assert.Equal(("LoadScene", null), (game.CurrentState, game.PrevState));
        game.ChangeState("MenuScene", false);
        EngineHost.Frame(0.02f);
        Assert.Equal(("MenuScene", "LoadScene", 1), (game.CurrentState, game.PrevState, menuLoads));
        EventManager.Instance.CallOnAuthorizeHandler(AuthorizeReply);
        Assert.Empty(LocalData.Instance.Skins);
        game.ChangeState("MenuScene", false);
        EngineHost.Frame(0.02f);
        Assert.Equal(1, menuLoads);
        game.ChangeState("MenuScene", true);
        EngineHost.Frame(0.02f);
        Assert.Equal(("MenuScene", "MenuScene", 2), (game.CurrentState, game.PrevState, menuLoads));
    }

    // A registered player authorizes once connected; the reply (through LobbyServer and EventManager)
    // fills LocalData, whose currency setter raises its event, then session and lib are asked.
    [Fact]
    public void AuthorizeReplyFillsLocalDataThenSessionAndLibraryAreAsked()
    {
        int credits = -1;
        Action<int> onCredits = value => credits = value;
        EventManager.OnSoftCurrencyChanged += onCredits;
        StartGame();
        Assert.Contains("\"api\":\"authorize\"", Request(_client));
        Reply(_client, AuthorizeReply);
        Assert.Contains("\"api\":\"session\"", Request(_client));
        EventManager.OnSoftCurrencyChanged -= onCredits;
        var data = LocalData.Instance;
        Assert.Equal((4, 250, 250, 12.5f, true), (data.SessionAmount, data.SoftCurrency, credits, data.Rating, data.DailyQuestsAvailable));
        Assert.Equal(new[] { 3, 5 }, data.Skins);
        Assert.Equal(3, data.CurrentSkin); // no saved skin: the first one owned
        Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1700000000000).UtcDateTime, data.NextQuestTime);
        Assert.Contains("\"api\":\"lib\"", Request(_client));
    }

    // A redirect reply to authorize sets HOST_PROD and the pid, and authorize is sent again with it.
    [Fact]
    public void RedirectedAuthorizeIsSentAgainWithTheNewPid()
    {
        StartGame();
        Assert.Contains("\"pid\":0,", Request(_client));
        Reply(_client, "{\"requestId\":101,\"redirect\":{\"project\":\"neon-and\",\"host\":\"web7.game-server.example\",\"pid\":7}}");
        string again = Request(_client);
        Assert.Equal(("web7.game-server.example", 7), (GameFsm.HOST_PROD, NetworkClientManager.Instance.pid));
        Assert.Contains("\"api\":\"authorize\"", again);
        Assert.Contains("\"pid\":7,", again);
    }

    // Settings saved in one run come back at the next start (LoadScene loads LocalData) in a fresh
    // LocalData, from the PlayerPrefs file alone.
    [Fact]
    public void SavedLocalDataIsLoadedAtTheNextStart()
    {
        var saved = LocalData.Instance;
        saved.Nickname = "Ann";
        saved.CurrentSkin = 4;
        saved.SkinColor = new Color32(10, 200, 30, 255);
        saved.MusicEnable = saved.SoundEnable = saved.HighQuality = false;
        saved.ControlsMode = EControlsMode.Swipe;
        saved.AdPopupShowTime = new DateTime(2024, 5, 6, 7, 8, 9);
        saved.Save();
        string prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "prefs.json"));
        File.WriteAllText(Path.Combine(InProcess.Clear(), "prefs.json"), prefs);
        StartGame();
        var d = LocalData.Instance;
        Assert.NotSame(saved, d);
        Assert.Equal(("Ann", 4, saved.SkinColor, false, false, false), (d.Nickname, d.CurrentSkin, d.SkinColor, d.MusicEnable, d.SoundEnable, d.HighQuality));
        Assert.Equal((EControlsMode.Swipe, saved.AdPopupShowTime), (d.ControlsMode, d.AdPopupShowTime));
    }

    // As LevelController.Start does: Initialization (overlay 803, the match's level controller)
    // enters Loading from inside its own handler, and the Fsm ends in Loading.
    [Fact]
    public void LevelFsmInitializationEntersLoadingFromItsHandler()
    {
        var overlay = EngineHost.Placeholder(typeof(SplashPanelManager), "SplashScreenCanvas").GetComponentInChildren<SplashPanel>();
        overlay.gameObject.SetActive(false);
        var level = EngineHost.Placeholder<LevelController>("Level");
        RemoteMutableData.sceneData = JsonUtility.FromJson<MasterResponseData<SceneResponse>>(
            "{\"response\":{\"scene\":[{\"id\":1,\"graphics\":[{\"platform\":\"and\",\"data\":{\"file\":\"arena.unity3d\",\"crc\":\"0\"}}]}]}}");
        var fsm = new LevelFsm();
        foreach (var state in new[] { "Initialization", "Loading", "Preparation", "Ready" }) fsm.AddState(state);
        fsm.EnterState("Initialization");
        Assert.Equal(("Loading", "Initialization"), (fsm.CurrentState, fsm.PrevState));
        Assert.Same(level, FastSingleton<GMatch>.Instance.levelController);
        Assert.True(overlay.gameObject.activeSelf);
    }

    // LevelController's player pool (CreatePlayer spawns, LeaveRoom recycles): a spawned player takes
    // a nickname item from its pool into the nickname canvas (OnPoolSpawn) and gives it back when
    // recycled (OnPoolRecycle); the next spawn reuses both.
    [Fact]
    public void PooledPlayerTakesANicknameItemAndGivesItBack()
    {
        var level = Prefab<LevelController>();
        level.uiGameController = Prefab<UIGameController>();
        level.uiGameController.nicknameCanvas = EngineHost.Placeholder<Canvas>("NicknameCanvas");
        level.uiNicknameItemPrefab = Prefab<UINicknameItem>().gameObject;
        var prefab = Prefab<Player>();
        prefab.body.AddComponent<PlayerVisibilityController>();
        prefab.uiNicknameItem = null;
        prefab.magnetBeamFx = null;
        level.playerPrefab = prefab.gameObject;
        FastSingleton<GMatch>.Instance.levelController = level;
        ObjectPool.CreatePool(level.playerPrefab, 1);
        ObjectPool.CreatePool(level.uiNicknameItemPrefab, 1);
        var player = ObjectPool.Spawn(level.playerPrefab, Vector3.one, Quaternion.identity).GetComponent<Player>();
        var item = player.uiNicknameItem;
        Assert.True(item.gameObject.activeSelf);
        Assert.Same(level.uiGameController.nicknameCanvas.transform, item.transform.parent);
        ObjectPool.Recycle(player.gameObject);
        Assert.False(player.gameObject.activeSelf || item.gameObject.activeSelf);
        Assert.Same(player.gameObject, ObjectPool.Spawn(level.playerPrefab, Vector3.zero, Quaternion.identity));
        Assert.Same(item, player.uiNicknameItem);
        Assert.True(item.gameObject.activeSelf);
    }

    // Player's landing effect from LevelController's pool: Play takes floor sparks from theirs; when
    // its sequence ends both go back (OnPoolRecycle zeroes the scale) and the next spawns reuse them.
    [Fact]
    public void GroundBoomFxGivesItselfAndItsSparksBackWhenItEnds()
    {
        var level = Prefab<LevelController>();
        level.groundBoomFx = Prefab<GroundBoomFx>().gameObject;
        level.groundBoomFx.AddComponent<MeshRenderer>();
        level.sparksFloorFx = Prefab<ParticleSystem>().gameObject;
        FastSingleton<GMatch>.Instance.levelController = level;
        ObjectPool.CreatePool(level.groundBoomFx, 1);
        ObjectPool.CreatePool(level.sparksFloorFx, 1);
        var boom = ObjectPool.Spawn(level.groundBoomFx, Vector3.zero, Quaternion.identity);
        boom.GetComponent<GroundBoomFx>().Play(1f);
        var sparks = EngineHost.Roots.Single(r => r.name.StartsWith("ParticleSystem") && r.activeSelf);
        for (int i = 0; i < 7; i++) EngineHost.Frame(0.1f);
        Assert.False(boom.activeSelf || sparks.activeSelf);
        Assert.Equal(Vector3.zero, boom.transform.localScale);
        Assert.Same(boom, ObjectPool.Spawn(level.groundBoomFx, Vector3.zero, Quaternion.identity));
        Assert.Same(sparks, ObjectPool.Spawn(level.sparksFloorFx, Vector3.zero, Quaternion.identity));
    }

    // AudioManager keeps a record per playing source: a name with no clip leaves a record that
    // matches nothing, and stopping a sound stops every source that plays it.
    [Fact]
    public void AudioManagerStopsEverySourceOfASoundAndOutlivesAMissingClip()
    {
        var audio = EngineHost.Placeholder<AudioManager>("AudioManager");
        B.Set(audio, "_musicClips", new[] { B.Clip("game_theme_3") });
        B.Set(audio, "_sfxClips", new[] { B.Clip("boost_spike") });
        audio.PlayMusic("no_such_theme");
        audio.PlayMusic("game_theme_3");
        Assert.Equal("game_theme_3", audio.mainMusicSource.clip.name);
        var second = EngineHost.Placeholder<AudioSource>("Second");
        audio.PlaySfx("no_such_sound", false, EngineHost.Placeholder<AudioSource>("Third"));
        audio.PlaySfx("boost_spike", true, audio.sfxBoostSource);
        audio.PlaySfx("boost_spike", true, second);
        Assert.True(audio.StopSfx("boost_spike"));
        Assert.False(audio.sfxBoostSource.isPlaying || second.isPlaying);
        Assert.False(audio.StopSfx("boost_spike"));
    }

    // The first scene's part that LoadScene needs: the overlay and GameThreadManager, started by a
    // frame, with a registered player (so authorize comes first); it connects to HOST_PROD, the test's lobby.
    GameThreadManager StartGame()
    {
        _lobby = new TcpListener(IPAddress.Loopback, GameFsm.PORT);
        _lobby.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _lobby.Start();
        GameFsm.HOST_PROD = LobbyHost;
        EngineHost.Placeholder(typeof(SplashPanelManager), "SplashScreenCanvas");
        var game = EngineHost.Placeholder<GameThreadManager>("GameThreadManager");
        SharedPrefs.UniqueId = "test-player";
        Until(_lobby.Pending, 10);
        _client = _lobby.AcceptTcpClient();
        _client.ReceiveTimeout = 5000;
        return game;
    }

    // The next request the client sends, frames running until it comes.
    static string Request(TcpClient client)
    {
        var stream = client.GetStream();
        Until(() => stream.DataAvailable, 10);
        var head = new byte[6];
        stream.ReadExactly(head);
        var body = new byte[(head[2] << 24) | (head[3] << 16) | (head[4] << 8) | head[5]];
        stream.ReadExactly(body);
        return Encoding.UTF8.GetString(body);
    }

    static void Reply(TcpClient client, string json)
    {
        var body = Encoding.UTF8.GetBytes(json);
        var head = new byte[] { 0x02, 0x1D, (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
        client.GetStream().Write(head.Concat(body).ToArray());
    }

    static T Prefab<T>() where T : Component => EngineHost.Placeholder(typeof(T), typeof(T).Name, asPrefab: true).GetComponent<T>();

    void OnLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) lock (_errors) _errors.Add(message);
    }
}
