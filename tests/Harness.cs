using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using StandIn.Servers;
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
