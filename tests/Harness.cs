using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Game.Fsms;
using Game.Managers;
using Game.Match;
using Game.Network.RuntimeData;
using Game.User;
using Garmerel.Bundles;
using Garmerel.Native.Crossplatform;
using Garmerel.Network;
using Garmerel.Utils;
using Lean;
using StandIn.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Runs the program as its users run it: the example start (host/) as a child process fed typed
// commands, its output collected; the stand-in servers run in the test's own process.
public sealed class Client : IDisposable
{
	readonly Process _process;
	readonly StringBuilder _output = new StringBuilder();
	public string DataDir { get; }

	public Client(string dataDir = null)
	{
		DataDir = dataDir ?? NewDataDir();
		var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = DataDir;
		_process = Process.Start(info);
		_process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
		_process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
		_process.BeginOutputReadLine();
		_process.BeginErrorReadLine();
	}

	/// <summary>A client that typed a nickname, pressed Play and is in a match.</summary>
	public static Client Joined()
	{
		var c = new Client();
		c.WaitFor("[Log] Market panel pages number");
		c.Do("type _nicknameInput Tester");
		c.Do("click _playBtn", "clicked");
		c.WaitFor("Game. Udp connected.");
		return c;
	}

	public static string NewDataDir() => Directory.CreateTempSubdirectory("arena-client-").FullName;

	public string Output { get { lock (_output) return _output.ToString(); } }

	public void Send(string command) => _process.StandardInput.WriteLine(command);

	/// <summary>Waits until the output holds the text (after the given offset), or fails.</summary>
	public int WaitFor(string text, double seconds = 30, int from = 0)
	{
		var until = DateTime.UtcNow.AddSeconds(seconds);
		int at;
		while ((at = Output.IndexOf(text, from, StringComparison.Ordinal)) < 0 && DateTime.UtcNow < until && !_process.HasExited)
			Thread.Sleep(50);
		at = Output.IndexOf(text, from, StringComparison.Ordinal);
		Assert.True(at >= 0, $"'{text}' not seen in the output:\n{Tail()}");
		return at;
	}

	/// <summary>The `screen` listing now.</summary>
	public string Screen()
	{
		int from = Output.Length;
		Send("screen");
		Send("wait 0");
		int start = WaitFor("> screen", 10, from);
		int end = WaitFor("> wait 0", 10, start);
		return Output.Substring(start, end - start);
	}

	/// <summary>Sends a command and waits for the line that answers it (e.g. "clicked").</summary>
	public void Do(string command, string answer = null)
	{
		int from = Output.Length;
		Send(command);
		if (answer != null) WaitFor(answer, 10, from);
	}

	public bool Exited(double seconds) => _process.WaitForExit(TimeSpan.FromSeconds(seconds));

	string Tail() { var o = Output; return o.Length > 4000 ? o.Substring(o.Length - 4000) : o; }

	public void Dispose()
	{
		if (!_process.HasExited) { try { Send("quit"); } catch (IOException) { } }
		if (!_process.WaitForExit(5000)) _process.Kill(true);
	}
}

public static class StandIns
{
	/// <summary>The stand-in servers with the given command-line options.</summary>
	public static StandInServers Start(params string[] options) => StandInServers.Start(Options.Parse(options));
}

// The program in the test process, as Host.dll starts it: host/'s first scene and game scenes,
// frames run here in real time. Start clears what a process start would find empty.
public static class InProcess
{
	static readonly string Prod = GameFsm.HOST_PROD;
	const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

	/// <summary>A fresh data folder, an empty engine and the static state src/, the stand-ins and host/ keep.</summary>
	public static string Clear()
	{
		string dir = Client.NewDataDir();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		EngineHost.Reset();
		if (Get<FileAutologger>(typeof(FileAutologger), "_instance") is { } logger) // each start logs to its own file alone
			Application.logMessageReceived -= (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback), logger, "WriteToFile");
		foreach (var t in typeof(LocalData).Assembly.GetTypes().Where(t => t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Singleton<>)))
			Set(t.BaseType, "_instance", null);
		foreach (var t in new[] { typeof(LocalData), typeof(NetPool), typeof(FileAutologger) }) Set(t, "_instance", null);
		foreach (var f in "_storeController _storeExtensionProvider".Split(' ')) Set(typeof(PurchaserManager), f, null);
		foreach (var t in new[] { typeof(SharedPrefs), typeof(DeviceInfo) }) Set(t, "javaClass", null);
		Set(typeof(SharedPrefs), "_uniqueId", "");
		Set(typeof(DeviceInfo), "_prevTimestamp", 0);
		DebugCallback.debugCallback = null;
		foreach (var f in typeof(EventManager).GetFields(Statics).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType))) f.SetValue(null, null);
		foreach (var f in typeof(RemoteMutableData).GetFields(Statics)) f.SetValue(null, Activator.CreateInstance(f.FieldType));
		var events = Get<Queue<Action>>(typeof(NetConnection), "_events");
		lock (events) events.Clear();
		Get<System.Collections.IDictionary>(typeof(DLCManager), "assetBundleRefs").Clear();
		FastSingleton<GMatch>.Instance.levelController = null;
		GameFsm.HOST_PROD = Prod;
		LeanTouch.Instance = null;
		LeanTouch.OnFingerDown = LeanTouch.OnFingerSet = LeanTouch.OnFingerUp = LeanTouch.OnFingerSwipe = null;
		GameScenes._level = null;
		return dir;
	}

	/// <summary>Clear, then host/'s first scene with the game scenes registered.</summary>
	public static string Start()
	{
		string dir = Clear();
		MenuScenes.First();
		GameScenes.Register();
		return dir;
	}

	static void Set(Type t, string field, object value) => t.GetField(field, Statics).SetValue(null, value);
	static T Get<T>(Type t, string field) => (T)t.GetField(field, Statics).GetValue(null);

	/// <summary>Frames in real time (the stand-ins pace by the clock) until done holds, or fails; with no condition, for the seconds.</summary>
	public static void Until(Func<bool> done, double seconds = 30, Action each = null)
	{
		var clock = Stopwatch.StartNew();
		double last = 0;
		while (clock.Elapsed.TotalSeconds < seconds && (done == null || !done()))
		{
			double now = clock.Elapsed.TotalSeconds;
			EngineHost.Frame((float)Math.Clamp(now - last, 0.001, 0.1));
			last = now;
			each?.Invoke();
			Thread.Sleep(15);
		}
		if (done != null) Assert.True(done(), "condition not reached in " + seconds + " s");
	}

	public static void Run(double seconds, Action each = null) => Until(null, seconds, each);

	public static T[] All<T>() where T : Component => EngineHost.Roots.SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();

	/// <summary>The last active component of that name (drawn on top).</summary>
	public static T Find<T>(string name) where T : Component => All<T>().LastOrDefault(c => c.gameObject.activeInHierarchy && c.name == name);

	/// <summary>Waits for the button to be active and interactable, then clicks it.</summary>
	public static void Press(string name)
	{
		Until(() => Find<Button>(name) is { interactable: true });
		Assert.True(EngineHost.Click(Find<Button>(name)));
	}
}
