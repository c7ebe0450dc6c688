// Test helpers: start the game as the start does (engine host, the start's scenes, the loader) and
// drive it with the start's input script, touches and keys.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	/// <summary>A loopback port where nothing listens: the content download fails at once.</summary>
	public const string NoContentServer = "http://127.0.0.1:9/";

	public static readonly List<string> Log = new List<string>();

	// Layout points (y down) of the menus' controls.
	public const string TopSword = "tap 600 385", BottomSword = "tap 600 505", PlayButton = "tap 690 510";
	public const string LeaderboardButton = "tap 690 582", PauseButton = "tap 70 710";

	static Play()
	{
		EngineHost.Log = line => { lock (Log) Log.Add(line); };
	}

	/// <summary>
	/// A fresh data folder (or the given one, to restart on saved data), the stand-ins back to their
	/// first state, then the loader, which loads the game scene and its main menu.
	/// </summary>
	public static Game Start(string dataDir = null, string contentUrl = NoContentServer)
	{
		Log.Clear();
		EngineHost.Reset(dataDir ?? NewDataDir());
		MobclixAndroid.TestReset();
		IABAndroid.TestReset();
		FacebookAndroid.TestReset();
		Game.openFeint = new LeaderboardService();
		Constants.BillingSupported = false;
		Scenes.Register(contentUrl);
		EngineHost.LoadScene("loader");
		EngineHost.RunSeconds(2f);
		return Game.Instance;
	}

	/// <summary>Runs the start (player/) in a process of its own on the data folder, a new session; returns its output.</summary>
	public static string RunPlayer(string dataDir, string script)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "-", "--data", dataDir, "--content", NoContentServer })
			start.ArgumentList.Add(arg);
		using (Process player = Process.Start(start))
		{
			player.StandardInput.Write(script);
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			return output;
		}
	}

	public static string NewDataDir()
	{
		return Path.Combine(Path.GetTempPath(), "slicegame-tests", Guid.NewGuid().ToString("N"));
	}

	public static void Run(string script)
	{
		ScriptRunner.Run(new StringReader(script));
	}

	/// <summary>From the main menu: mode select, the mode's button, PLAY.</summary>
	public static void StartMode(Game.GameMode mode)
	{
		Run(TopSword + "\nwait 4\ntap 308 " + (231 + 75 * (int)mode) + "\nwait 0.5\n" + PlayButton + "\nwait 1");
	}

	public static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	public static SliceableObject[] Pool { get { return (SliceableObject[])Field(Game.Instance, "pool"); } }

	public static string Menu { get { return Field(Game.Instance.Interface, "state").ToString(); } }

	public static bool Logged(string text)
	{
		lock (Log) return Log.Exists(line => line.Contains(text));
	}

	/// <summary>Runs frames until a whole object of the type is in the slicing index.</summary>
	public static SliceableObject WaitForObject(Func<SliceableObject, bool> match, float seconds = 10f)
	{
		for (float end = EngineHost.Time + seconds; EngineHost.Time < end; EngineHost.Frame())
		{
			foreach (SliceableObject o in Play.Pool)
			{
				if (o.IsActive && o.IsWhole && o.gameObject.layer == Constants.VeggieLayer && o.Position.y > -300f && match(o))
					return o;
			}
		}
		throw new Exception("no such object was launched");
	}

	/// <summary>A stroke through the piece's current position, from left to right.</summary>
	public static void Cut(SliceableObject piece)
	{
		Cut(new[] { piece });
	}

	/// <summary>One stroke through each piece's current position in turn.</summary>
	public static void Cut(IList<SliceableObject> pieces)
	{
		for (int i = 0; i < pieces.Count; i++)
		{
			Vector2 at = new Vector2(pieces[i].Position.x + 512f, pieces[i].Position.y + 384f);
			EngineHost.Touch(0, i == 0 ? TouchPhase.Began : TouchPhase.Moved, at - new Vector2(80f, 0f));
			EngineHost.Frame();
			EngineHost.Touch(0, TouchPhase.Moved, at + new Vector2(80f, 0f));
			EngineHost.Frame();
		}
		EngineHost.Touch(0, TouchPhase.Ended, new Vector2(pieces[pieces.Count - 1].Position.x + 592f, pieces[pieces.Count - 1].Position.y + 384f));
		EngineHost.Frame();
	}

	/// <summary>The pieces that can still be cut, as the slicing index holds them now.</summary>
	public static List<SliceableObject> Indexed()
	{
		SliceableObjectStack found = new SliceableObjectStack();
		SliceableObject.ObjectGraph.Search(found, new AABB(Vector2.zero, new Vector2(600f, 400f)));
		List<SliceableObject> pieces = new List<SliceableObject>();
		for (int i = 0; i < found.Count; i++)
			pieces.Add(found[i]);
		return pieces;
	}

	/// <summary>Cuts the object, then its halves once they can be cut: the object is diced.</summary>
	public static void Dice(SliceableObject obj)
	{
		Cut(obj);
		EngineHost.RunSeconds(0.25f);
		List<SliceableObject> halves = Indexed().FindAll(p => p.GetRootObject() == obj);
		Cut(halves);
	}
}
