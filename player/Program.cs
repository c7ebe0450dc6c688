// The start (stands in for the engine's player): sets up the engine stand-in, builds the first scene and runs an input script of touches, keys and waits.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string scriptPath = null;
		string dataDir = Path.Combine(Directory.GetCurrentDirectory(), "data");
		string contentUrl = Environment.GetEnvironmentVariable("CONTENT_SERVER_URL");
		if (string.IsNullOrEmpty(contentUrl))
			contentUrl = "http://127.0.0.1:8765/";
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
			else if (args[i] == "--content" && i + 1 < args.Length) contentUrl = args[++i];
			else if (scriptPath == null) scriptPath = args[i];
			else { Console.Error.WriteLine("usage: Player [script-file|-] [--data DIR] [--content URL]"); return 2; }
		}

		EngineHost.Reset(dataDir);
		Scenes.Register(contentUrl);
		EngineHost.LoadScene("loader");
		using (TextReader script = scriptPath == null || scriptPath == "-" ? Console.In : new StreamReader(scriptPath))
			ScriptRunner.Run(script);
		return 0;
	}
}

/// <summary>
/// Runs the input script, one command a line, each echoed with the game time it happens: wait S, tap X Y,
/// swipe X1 Y1 X2 Y2 (points in the 1024x768 layout, y down), back, pause, resume, quit. Blank lines and
/// lines starting with # are skipped. The run also ends when the game quits.
/// </summary>
public static class ScriptRunner
{
	private const int SwipeMoveFrames = 6;

	public static void Run(TextReader script)
	{
		string line;
		while (!EngineHost.QuitRequested && (line = script.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			EngineHost.Log(string.Format(CultureInfo.InvariantCulture, "[{0,6:F2}] {1}", EngineHost.Time, line));
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			float[] n = new float[w.Length - 1];
			bool numbers = true;
			for (int i = 1; i < w.Length; i++)
				numbers &= float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1]);
			string command = w[0].ToLowerInvariant();
			if (command == "quit" && n.Length == 0)
				break;
			if (!numbers || !Execute(command, n))
				EngineHost.Log("  (not understood: " + line + ")");
		}
		EngineHost.Log(string.Format(CultureInfo.InvariantCulture, "run ended at t={0:F2}{1}, {2} script error(s)",
			EngineHost.Time, EngineHost.QuitRequested ? " (the game quit)" : "", EngineHost.Errors.Count));
	}

	private static bool Execute(string command, float[] n)
	{
		switch (command)
		{
			case "wait" when n.Length == 1:
				EngineHost.RunSeconds(n[0]);
				return true;
			case "tap" when n.Length == 2:
				EngineHost.Touch(0, TouchPhase.Began, ToEngine(n[0], n[1]));
				EngineHost.Frame();
				EngineHost.Touch(0, TouchPhase.Ended, ToEngine(n[0], n[1]));
				EngineHost.Frame();
				return true;
			case "swipe" when n.Length == 4:
				Vector2 from = ToEngine(n[0], n[1]), to = ToEngine(n[2], n[3]);
				EngineHost.Touch(0, TouchPhase.Began, from);
				EngineHost.Frame();
				for (int i = 1; i <= SwipeMoveFrames; i++)
				{
					EngineHost.Touch(0, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / SwipeMoveFrames));
					EngineHost.Frame();
				}
				EngineHost.Touch(0, TouchPhase.Ended, to);
				EngineHost.Frame();
				return true;
			case "back" when n.Length == 0:
				EngineHost.PressKey(KeyCode.Escape);
				EngineHost.Frame();
				return true;
			case "pause" when n.Length == 0:
			case "resume" when n.Length == 0:
				EngineHost.ApplicationPause(command == "pause");
				EngineHost.Frame();
				return true;
			default:
				return false;
		}
	}

	/// <summary>Layout point (y down) to engine screen point (y up).</summary>
	private static Vector2 ToEngine(float x, float y)
	{
		return new Vector2(x, Screen.height - y);
	}
}
