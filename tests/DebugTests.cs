/*
 * Tests for logging, error-report upload, the debug HUD, scene components, bundle caching, file
 * helpers, the device ping and id storage, each against servers from StandIns.Start. Some run the
 * program as a child process through Client and read its printed output. Others drive frames in
 * this process with Until or Run and read components directly. These tests share static engine and
 * program state, so each starts from EngineHost.Reset or InProcess.Clear, and several reset again
 * at their end so later tests start empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Game.Components;
using Game.Level;
using Garmerel.Bundles;
using Garmerel.IO;
using Garmerel.Log;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using Xunit;
using static InProcess;

// Issue 7: debug, logging and the components that no code adds. The upload needs this machine to
// trust the stand-in's certificate (stubs/hosts.sh --trust with the default cert path).
public class DebugTests
{
    // A launch of the first scene's logging part: DebugCallback hands errors to DebugLogger, whose
    // Start sends what earlier launches left in error.log; an early error comes before that Start.
    static void Launch(string earlyError = null)
    {
        // Reset first so that objects from an earlier launch are gone. The early error is logged
        // after both objects exist but before the single frame in which the logger starts.
        EngineHost.Reset();
        EngineHost.Placeholder<DebugCallback>("DebugCallback");
        EngineHost.Placeholder<DebugLogger>("DebugLogger");
        if (earlyError != null) Debug.LogError(earlyError);
        EngineHost.Frame(0.02f);
    }

    [Fact]
    public void AnErrorReachesTheLogEndpointOnceWithTheDeviceData()
    {
        // Clear points UNITY_PERSISTENT_DATA_PATH at a new folder, so server.log lies under the
        // program's data folder rather than the one handed to the servers.
        using var servers = StandIns.Start("--reports", Client.NewDataDir());
        string sentLog = Path.Combine(InProcess.Clear(), "Log", "server.log");
        DeviceInfo.Init();
        SharedPrefs.Init();
        // Sent takes a snapshot of the reports, parses each one's "data" form field as JSON, and
        // keeps those whose error message contains the text.
        JsonNode[] Sent(string text) => servers.Http.Reports.ToArray().Select(r => JsonNode.Parse(r.Fields["data"]))
            .Where(d => ((string)d["data"]["mobile"]["error"]["message"]).Contains(text)).ToArray();
        Launch("Early in the arena");
        Debug.LogError("Boom in the arena");
        // The first launch found no earlier error.log, so none of its errors has been sent yet.
        Assert.Empty(servers.Http.Reports);
        // This second launch uploads both errors the first launch left behind.
        Launch();
        Until(() => File.ReadAllText(sentLog).Contains("Boom"), 15);  // a sent error is recorded once its answer came
        Assert.Single(Sent("Early in the arena"));
        var report = Assert.Single(Sent("Boom"))["data"];
        // An error logged as "Boom in the arena" arrives with the "Error : " prefix.
        Assert.Equal("Error : Boom in the arena", (string)report["mobile"]["error"]["message"]);
        Assert.Equal(DeviceInfo.BundleVersion, (string)report["mobile"]["error"]["build_version"]);
        Assert.Equal(SystemInfo.deviceModel, (string)report["mobile"]["error"]["capabilities"]["model"]);
        Assert.Equal("release", (string)report["mobile"]["build_type"]);
        Assert.Equal(SharedPrefs.UniqueId, (string)report["user"]["uid"]);
        // The same error again: the next launch sends only the logger's own new line, not it.
        Debug.LogError("Boom in the arena");
        Launch();
        Until(() => Sent("Debug logger : OK").Length == 1, 15);
        Assert.Single(Sent("Debug logger : OK"));
        Assert.Single(Sent("Boom"));
        // Reset so the placeholders don't carry over into other tests.
        EngineHost.Reset();
    }

    [Fact]
    public void TheStartOpensOneHtmlLogAndEveryLineLandsWithItsColour()
    {
        using var servers = StandIns.Start();
        string log;
        // The using block ends the child process before its Logs folder is read.
        using (var c = new Client()) { c.WaitFor("MenuScene_OnEnter"); log = Path.Combine(c.DataDir, "Logs"); }
        string html = File.ReadAllText(Assert.Single(Directory.GetFiles(log)));
        // Each kind of entry is headed [MESSAGE], and only the colour differs: 3333ff for a plain
        // log, cc9900 for a warning, red for errors and exceptions.
        Assert.Contains("<font color=\"3333ff\"><b>[MESSAGE]</b><br>MenuScene_OnEnter</font>", html);
        string dir = InProcess.Clear();
        // Clear removed the previous logger and its handler, so this Start opens a new file in the
        // fresh folder's Logs.
        FileAutologger.Instance.Start();
        Debug.LogWarning("a warning");
        Debug.LogError("an error");
        Debug.LogException(new InvalidOperationException("an exception"));
        html = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(dir, "Logs"))));
        Assert.Contains("<font color=\"cc9900\"><b>[MESSAGE]</b><br>a warning</font>", html);
        Assert.Contains("<font color=\"red\"><b>[MESSAGE]</b><br>an error</font>", html);
        Assert.Contains("<font color=\"red\"><b>[MESSAGE]</b><br>InvalidOperationException: an exception</font>", html);
    }

    [Fact]
    public void TheDebugHudShowsEachFigureWhileAMatchRuns()
    {
        using var servers = StandIns.Start();
        using var c = Client.Joined();
        int at = c.WaitFor("Ping ok");
        // Searching from just past the first match requires a second "Ping ok" line before the
        // screen is read.
        c.WaitFor("Ping ok", 10, at + 1);
        string screen = c.Screen();
        Assert.Matches("_pingLabel \"\\d+ms\"", screen);
        // The time label reads as "Nms / K" with K at least 1.
        Assert.Matches("_timeLabel \"\\d+ms / [1-9]\\d*\"", screen);
        Assert.Contains("_memoryText \"TODO\"", screen);
        Assert.Contains("_horizontalText \"1280\"", screen);
        Assert.Contains("_verticalText \"720\"", screen);
        Assert.Contains("_inputField [input: \"\"]", screen);
    }

    // The program joined in this process (host/'s scenes and typed commands), so the scene
    // components' state can be read while a match runs.
    [Fact]
    public void TheSceneComponentsRunWhileAMatchRuns()
    {
        using var servers = StandIns.Start();
        InProcess.Start();
        Until(() => Find<UnityEngine.UI.InputField>("_nicknameInput") != null);
        Find<UnityEngine.UI.InputField>("_nicknameInput").text = "Tester";
        Press("_playBtn");
        // Reflection and look-at cameras appear once the level is loaded and active.
        Until(() => All<ReflectionCamera>().Length > 0 && All<LookAtCamera>().Any(l => l.gameObject.activeInHierarchy));
        Run(1);
        var cam = Camera.main.transform;
        var mirror = Assert.Single(All<ReflectionCamera>()).transform;
        // The mirror is the camera reflected in the plane y = 5: a camera at y 12 puts the mirror
        // at y -2.
        Assert.Equal(new Vector3(cam.position.x, 10 - cam.position.y, cam.position.z), mirror.position);
        // This rules out a camera standing exactly on the plane, where the two positions would
        // coincide.
        Assert.NotEqual(cam.position, mirror.position);
        var levelCam = All<LevelController>().Single().camController.cam.transform;
        Assert.All(All<LookAtCamera>().Where(l => l.gameObject.activeInHierarchy), l => Assert.Equal(levelCam.rotation, l.transform.rotation));
        var offseter = All<TextureOffseter>().Single().GetComponent<Renderer>().material;
        var tiles = All<AnimateTiledTexture>().Single().GetComponent<Renderer>().sharedMaterial;
        // A scale of 0.5 by 0.5 shows a 2 by 2 grid of cells, so a full cycle visits four distinct
        // offsets.
        Assert.Equal(new Vector2(0.5f, 0.5f), tiles.GetTextureScale("_MainTex"));
        var scroll = offseter.GetTextureOffset("_MainTex");
        var cells = new System.Collections.Generic.HashSet<Vector2>();
        var changer = All<ColorChanger>().Single();
        changer.InvokeUpdateColor(0.3f);
        // Each frame adds the current offset; the wait ends once an offset repeats and four have
        // been seen.
        Until(() => !cells.Add(tiles.GetTextureOffset("_MainTex")) && cells.Count == 4, 2);
        Assert.True(offseter.GetTextureOffset("_MainTex").y > scroll.y);
        Assert.Equal(4, cells.Count);
        var block = new MaterialPropertyBlock();
        changer.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.True(block.GetColor("_TintColor").g > 0.5f);
        // A drag of finger 0 moves the debug HUD by the pointer delta.
        var hud = All<HUDNode>().Single().transform;
        var before = hud.position;
        // Finger 0 goes down at (100,100) and moves to (160,130), a delta of (60,30).
        foreach (var command in new[] { "touch 100 100", "move 160 130", "release" }) Program.Command(command);
        Assert.Equal(before + new Vector3(60, 30, 0), hud.position);
        InProcess.Clear();
    }

    [Fact]
    public void DlcManagerKeepsLoadedBundlesUntilUnloadAndTheDiskCacheUntilCleaned()
    {
        using var servers = StandIns.Start();
        InProcess.Clear();
        // This placeholder exists only to run the download coroutines.
        var runner = EngineHost.Placeholder<HUDNode>("Runner");
        string url = "http://dw.game-server.example/neon/" + servers.Store.BundleFile;
        int Fetches() => servers.Http.Requests.Count(r => r.EndsWith(servers.Store.BundleFile));
        bool Load()
        {
            bool? ok = null;
            runner.StartCoroutine(DLCManager.DownloadAllAssetBundle(url, 0, 0, r => ok = r));
            // Until runs frames, and the coroutine advances only during those frames.
            Until(() => ok != null, 10);
            return ok == true;
        }
        Assert.True(Load());
        Assert.NotNull(DLCManager.GetAssetBundle(url, 0, 0));
        Assert.True(DLCManager.isCached(url, 0));
        // The bundle is still loaded, so nothing is fetched.
        Assert.True(Load());
        DLCManager.UnloadAssetBundle(url, 0, false);
        Assert.Null(DLCManager.GetAssetBundle(url, 0, 0));
        // Unload keeps the disk cache, so the count below stays at 1.
        Assert.True(Load());
        Assert.Equal(1, Fetches());
        DLCManager.UnloadAssetBundle(url, 0, false);
        DLCManager.CleanCache();
        Assert.False(DLCManager.isCached(url, 0));
        Assert.True(Load());
        // CleanCache emptied the disk cache, so this load fetched the file a second time.
        Assert.Equal(2, Fetches());
        DLCManager.UnloadAssetBundle(url, 0, false);
        EngineHost.Reset();
    }

    [Fact]
    public void FileManagerGuardsMissingAndExistingFiles()
    {
        string f = Path.Combine(InProcess.Clear(), "sub", "a.txt");
        FileManager.CreateFile(f);
        Assert.Equal("File already exists", Assert.Throws<Exception>(() => FileManager.CreateFile(f)).Message);
        FileManager.AppendFileContents(f, "b");
        // Prepend puts "a" before "b", and the following append gives "abc".
        FileManager.PrependFileContents(f, "a");
        FileManager.AppendFileContents(f, "c");
        Assert.Equal("abc", FileManager.GetFileContents(f));
        // Truncate empties the file but keeps it.
        FileManager.TruncateFileContents(f);
        Assert.True(FileManager.GetFileExists(f));
        Assert.Equal("", FileManager.GetFileContents(f));
        FileManager.DeleteFile(f);
        Assert.Equal("File does not exist", Assert.Throws<Exception>(() => FileManager.DeleteFile(f)).Message);
        Assert.Equal("Invalid file name", Assert.Throws<Exception>(() => FileManager.GetFileExists("")).Message);
        string plain = "plain-" + Guid.NewGuid().ToString("N") + ".txt"; // no directory part: the working directory
        FileManager.CreateFile(plain);
        FileManager.DeleteFile(plain);
        FileManager.SetCurrentPath("Data");
        // The current path is joined with no separator: "Data" plus "a.txt" gives "Dataa.txt".
        Assert.Equal("Dataa.txt", FileManager.GetRelativeFilePath("a.txt"));
        // Reset to null so other tests resolve plain names against the working directory.
        FileManager.SetCurrentPath(null);
    }

    [Fact]
    public void DeviceInfoPingsOncePerFiveSecondWindow()
    {
        using var servers = StandIns.Start();
        DeviceInfo.Init();
        int Pings() => servers.Http.Requests.Count(r => r.EndsWith("/ping.txt"));
        var end = DateTime.UtcNow.AddSeconds(7);
        // Poll every half second for up to seven seconds until the first ping request is seen.
        while (Pings() == 0 && DateTime.UtcNow < end) { DeviceInfo.IsNetworkAvailable(); Thread.Sleep(500); }
        Assert.Equal("GET http://cdn5.ping-host.example/ping.txt", servers.Http.Requests.Single(r => r.EndsWith("/ping.txt")));
        Assert.True(DeviceInfo.IsNetworkAvailable());
        // The further call made above stays within the same five-second window and sends no new
        // ping.
        Assert.Equal(1, Pings());
        Assert.Equal(Application.version, DeviceInfo.BundleVersion);
        Assert.Equal(1, DeviceInfo.VersionCode);
    }

    [Fact]
    public void SharedPrefsKeepsTheIdNativeAndFallsBackToPlayerPrefs()
    {
        // Keep the id so it can be restored at the end.
        string dir = InProcess.Clear(), id = SharedPrefs.UniqueId;
        SharedPrefs.Init();
        SharedPrefs.Save("/Garmerel", SharedPrefs.FILE_NAME, " p-42\n");
        SharedPrefs.Save("/Garmerel", SharedPrefs.FILE_NAME, "");
        // Saving empty content left the earlier file text in place.
        Assert.Equal(" p-42\n", File.ReadAllText(Path.Combine(dir, "Garmerel", SharedPrefs.FILE_NAME)));
        // Read resolves its path under the data folder, so it reads the same file Save wrote.
        Assert.Equal(" p-42\n", SharedPrefs.Read("/Garmerel/Neon_100.id"));
        File.Delete(Path.Combine(dir, "Garmerel", SharedPrefs.FILE_NAME));
        // The file is gone, so this value comes from the PlayerPrefs fallback, and assigning it
        // trims " p-42\n" to "p-42".
        SharedPrefs.UniqueId = SharedPrefs.Read("/Garmerel/Neon_100.id");
        Assert.Equal("p-42", SharedPrefs.UniqueId);
        // Restore the id so later tests see the original.
        SharedPrefs.UniqueId = id;
    }
}
