// Image maps from the content server: the message of the day, more games, links, the cache, refused streams.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ContentServer;
using UnityEngine;
using Xunit;

public class ImageMapTests : IDisposable
{
	/// <summary>
	/// Dispose stops the content server and closes the answering listener, so each test releases
	/// its loopback ports. Answer replaces the listener whenever it is called again.
	/// </summary>
	private ContentServerHost server;
	private HttpListener listener;

	public void Dispose()
	{
		server?.Stop();
		listener?.Close();
	}

	[Fact]
	public void TheMessageOfTheDayArrivesFromTheContentServerAndShows()
	{
		Play.Start(null, Serve());
		// The first start has no saved hash, so the logged request carries hash=(none).
		Assert.True(Play.Logged("POST / action=GetFile qsimd=maps hash=(none)"));
		Assert.Equal(ImageMapData.ImageMapState.Visible, Map("D_MOTD").State);
		Assert.True(MoreGamesButton.Visible);
	}

	[Fact]
	public void TheMoreGamesButtonShowsItsBlockingMapAndTheBackKeyHidesIt()
	{
		Play.Start(null, Serve());
		// While D_MORE_GAMES is visible, the bottom sword tap does not reach the menu, so no
		// leaderboards line is logged.
		Play.Run("tap 737 194\nwait 0.5\ntap 87 623\nwait 1\n" + Play.BottomSword + "\nwait 0.5");
		Assert.Equal(ImageMapData.ImageMapState.Visible, Map("D_MORE_GAMES").State);
		Assert.False(Play.Logged("[leaderboards]"));

		// The back key hides the map and does not request a quit.
		Play.Run("back\nwait 0.5");
		Assert.Equal(ImageMapData.ImageMapState.Hidden, Map("D_MORE_GAMES").State);
		Assert.False(EngineHost.QuitRequested);
		// With the map hidden, the same sword tap reaches the menu again and logs the leaderboards
		// line.
		Play.Run(Play.BottomSword + "\nwait 0.5");
		Assert.True(Play.Logged("[leaderboards]"));
	}

	[Fact]
	public void EachLinkTypeDoesItsJobAndANonBlockingMapLetsOtherTapsThrough()
	{
		// D_MOTD is non-blocking and carries one link of each kind: a URL, an OPEN of another map,
		// a script command and a CLOSE. D_OTHER exists only so that it can be opened.
		Play.Start(null, Serve(Content(
			"map D_MOTD", "block false", "area 500 300 500 400",
			"link 550 470 100 70 URL http://games.example/page",
			"link 700 310 100 30 FCommand OPEN D_OTHER",
			"link 820 310 100 30 FCommand cmd ping",
			"link 900 650 90 40 FCommand CLOSE",
			"map D_OTHER", "block false", "area 10 10 200 200")));
		int pings = 0;
		// The callback counts how often the PING script event fires. The cmd ping link should fire
		// it exactly once.
		ImageMapManager.Instance.RegisterScriptEvent("PING", delegate { pings++; });

		Play.Run(Play.BottomSword + "\nwait 0.5\ntap 750 325\ntap 870 325\ntap 945 670\nwait 1");
		Assert.True(Play.Logged("Application.OpenURL http://games.example/page"));
		Assert.False(Play.Logged("[leaderboards]"));
		Assert.Equal(ImageMapData.ImageMapState.Visible, Map("D_OTHER").State);
		Assert.Equal(1, pings);
		Assert.Equal(ImageMapData.ImageMapState.Hidden, Map("D_MOTD").State);

		// Once D_MOTD is closed, the bottom sword reaches the menu as usual.
		Play.Run(Play.BottomSword + "\nwait 0.5");
		Assert.True(Play.Logged("[leaderboards]"));
	}

	[Fact]
	public void TheCacheIsLoadedOnAMatchingHashAndWithTheNetworkUnreachable()
	{
		// Both starts share one data folder and one server. The first start fills the cache and
		// the stored hash. The second finds the hash matching and loads the maps from the cache.
		string dataDir = Play.NewDataDir(), url = Serve();
		Play.Start(dataDir, url);
		Play.Start(dataDir, url);
		Assert.True(Play.Logged("hash matches"));
		Assert.True(Play.Logged("Loaded from cache!"));
		Assert.Equal(ImageMapData.ImageMapState.Visible, Map("D_MOTD").State);

		// With the network unreachable there is no POST at all, yet the maps still come from the
		// cache.
		StartUnreachable(dataDir, url);
		Assert.False(Play.Logged("POST"));
		Assert.True(Play.Logged("Loaded from cache!"));
		Assert.Equal(ImageMapData.ImageMapState.Visible, Map("D_MOTD").State);
	}

	[Fact]
	public void AStreamWithAWrongValidatorAnImpossibleCountOrCutShortIsRefusedAndTheMapsHashAndCacheStay()
	{
		Play.Start(null, Serve());
		ImageMapData[] maps = ImageMapManager.Instance.imageMaps;
		// The stored hash and the cache file's bytes are saved here, so every refused stream can
		// be checked against them.
		string hash = PlayerPrefs.GetString("IMM_CACHE_HASH", ""), cacheFile = Path.Combine(Application.persistentDataPath, "imm_cache.dat");
		byte[] cache = File.ReadAllBytes(cacheFile);
		byte[] content = ContentDescription.Encode(ContentDescription.Parse("map D_BAD\narea 0 0 10 10"));
		// Three corruptions of one valid stream. The first flips the lowest bit of the first byte.
		// The second overwrites the four bytes at offset 8 with the stream's own total length. The
		// third drops the last four bytes.
		byte[] wrongValidator = (byte[])content.Clone(), impossibleCount = (byte[])content.Clone(), cutShort = content[..^4];
		wrongValidator[0] ^= 1;
		BitConverter.GetBytes(content.Length).CopyTo(impossibleCount, 8);

		foreach (byte[] stream in new[] { wrongValidator, impossibleCount, cutShort })
		{
			ImageMapManager manager = ImageMapManager.Instance;
			// Each pass points the manager at a new listener that answers with the corrupted
			// stream, then reruns the startup coroutine for half a second.
			manager.DataServerURL = Answer(ContentDescription.Answer(stream, ""));
			manager.StartCoroutine(manager.StartupRoutine());
			EngineHost.RunSeconds(0.5f);
			// Assert.Same requires the very same array instance, not merely equal contents.
			Assert.Same(maps, manager.imageMaps);
			Assert.Equal(ImageMapData.ImageMapState.Visible, Map("D_MOTD").State);
			Assert.Equal(hash, PlayerPrefs.GetString("IMM_CACHE_HASH", ""));
			Assert.Equal(cache, File.ReadAllBytes(cacheFile));
		}
		// The error messages are checked once, after all three streams have been tried. Only two
		// distinct messages are required; the truncated stream is not tied to either one.
		Assert.Contains(EngineHost.Errors, e => e.Contains("Invalid content file"));
		Assert.Contains(EngineHost.Errors, e => e.Contains("Invalid image map count"));
	}

	private static ImageMapData Map(string name)
	{
		// Array.Find returns null when no map has the name, so reading State on the result throws.
		return Array.Find(ImageMapManager.Instance.imageMaps, m => m.Name == name);
	}

	private static InterfaceButton MoreGamesButton
	{
		get { return (InterfaceButton)Play.Field(Game.Instance.Interface, "buttonMoreGames"); }
	}

	/// <summary>The content server stand-in on a free loopback port, logging into Play.Log; its URL.</summary>
	private string Serve(string contentFolder = null)
	{
		server = new ContentServerHost(contentFolder);
		// Log lines are added under a lock on Play.Log, the same lock MenuTests.LogCount takes
		// when it reads the list.
		server.Log = line => { lock (Play.Log) Play.Log.Add(line); };
		server.Start(FreeUrl());
		return server.Prefix;
	}

	/// <summary>A content folder of the test's own holding maps.txt with the given lines.</summary>
	private static string Content(params string[] lines)
	{
		string folder = Play.NewDataDir();
		Directory.CreateDirectory(folder);
		File.WriteAllLines(Path.Combine(folder, "maps.txt"), lines);
		return folder;
	}

	/// <summary>A loopback listener that answers every request with the body; its URL.</summary>
	private string Answer(byte[] body)
	{
		// A new listener on a new port is made on every call, so each stream in the loop is served
		// by its own URL.
		listener?.Close();
		string url = FreeUrl();
		HttpListener l = listener = new HttpListener();
		l.Prefixes.Add(url);
		l.Start();
		// The background loop answers each request with the same body. Once the listener is
		// closed, GetContextAsync throws and the loop returns.
		Task.Run(async () =>
		{
			while (l.IsListening)
			{
				try
				{
					HttpListenerContext c = await l.GetContextAsync();
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
				catch (Exception) { return; }
			}
		});
		return url;
	}

	private static string FreeUrl()
	{
		// Binding to port 0 lets the system pick a free port. The probe is stopped at once so the
		// server can bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return "http://127.0.0.1:" + port + "/";
	}

	/// <summary>Play.Start on saved data, with the network reported unreachable from the first frame.</summary>
	private static void StartUnreachable(string dataDir, string contentUrl)
	{
		// The log is cleared so that later Logged checks see only this run.
		Play.Log.Clear();
		EngineHost.Reset(dataDir);
		// Reachability is set before the loader scene loads, so the scene sees no network from its
		// first frame.
		EngineHost.Reachability = NetworkReachability.NotReachable;
		Scenes.Register(contentUrl);
		EngineHost.LoadScene("loader");
		EngineHost.RunSeconds(2f);
	}
}
