// The menus and the services behind them: pause and resume, game over, the music and sound toggles, help, the remove-ads purchase, ads, leaderboards, lifetime stats and achievements, the back key, no connection, FPSCounter and LayerCamera.
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	// Layout points (y down) of the main menu's help, music, sound and remove-ads buttons and the game-over share button.
	const string Help = "tap 420 612", Music = "tap 755 697", Sound = "tap 755 612", RemoveAds = "tap 585 610";
	/// <summary>
	/// Wait is wrapped in newlines so it can be placed between two script commands.
	/// </summary>
	const string Share = "tap 227 281", Wait = "\nwait 1\n";
	/// <summary>
	/// The product id is read from a private static field through reflection. If the field is
	/// absent, GetField returns null and the GetValue call throws.
	/// </summary>
	static readonly string RemoveAdsProduct = (string)typeof(VSInterface).GetField("C_REMOVE_ADS_PRODUCT_ID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

	static object Ui(string name) { return Play.Field(Game.Instance.Interface, name); }

	/// <summary>A message as set, its lines joined by spaces.</summary>
	static string Shown(string name) { return ((StringInfo)Ui(name)).Text.Replace('\n', ' '); }

	/// <summary>
	/// Unlike Play.Logged, this counts matching lines, so an event can be checked for having
	/// happened exactly once or twice. It reads under the same lock the content server's log
	/// callback takes.
	/// </summary>
	static int LogCount(string text) { lock (Play.Log) return Play.Log.Count(l => l.Contains(text)); }

	/// <summary>
	/// Uses the same rule as GameTests: errors mentioning ImageMapManager are ignored and any other
	/// error fails.
	/// </summary>
	static void NoScriptErrors() { Assert.Empty(EngineHost.Errors.FindAll(e => !e.Contains("ImageMapManager"))); }

	/// <summary>
	/// First throws if no audio source has the given game object name.
	/// </summary>
	static AudioSource Channel(string name) { return EngineHost.FindAll<AudioSource>().First(a => a.gameObject.name == name); }

	/// <summary>A Hardcore game from the main menu, with the given number of veggies diced, ended by the first one that falls uncut.</summary>
	static void PlayHardcoreToGameOver(int dice = 0)
	{
		Play.StartMode(Game.GameMode.Hardcore);
		// Each dice waits for a Normal-class object. With dice = 0 the game simply runs on until a
		// veggie falls.
		for (int i = 0; i < dice; i++)
			Play.Dice(Play.WaitForObject(o => o.Class == SliceableObjectClass.Normal));
		WaitForGameOver();
	}

	static void WaitForGameOver()
	{
		// Frames run for up to 30 seconds of engine time. A further second then lets the game-over
		// menu settle before the final check.
		for (float end = EngineHost.Time + 30f; Play.Menu != "GameOver" && EngineHost.Time < end; )
			EngineHost.Frame();
		Play.Run("wait 1");
		Assert.Equal("GameOver", Play.Menu);
	}

	[Fact]
	public void ThePauseButtonBackKeyAndApplicationPausePauseTheTopSwordResumesTheBottomSwordQuits()
	{
		string data = Play.NewDataDir();
		Game game = Play.Start(data);
		Play.StartMode(Game.GameMode.Training);
		Play.Cut(Play.WaitForObject(o => true));

		Play.Run(Play.PauseButton + Wait);
		Assert.Equal("Paused", Play.Menu);
		Assert.False(game.IsPlaying);
		// A tap on the pause button while the pause menu still slides away is ignored.
		Play.Run(Play.TopSword + "\n" + Play.PauseButton + Wait);
		Assert.Equal("Playing", Play.Menu);
		Assert.True(game.IsPlaying);

		// The back key toggles pause in both directions. The pause command pauses play just as the
		// pause button does.
		Play.Run("back" + Wait);
		Assert.Equal("Paused", Play.Menu);
		Play.Run("back" + Wait);
		Assert.Equal("Playing", Play.Menu);
		Play.Run("pause" + Wait);
		Assert.Equal("Paused", Play.Menu);
		Assert.False(game.IsPlaying);

		Play.Run(Play.BottomSword + "\nwait 2");
		Assert.Equal("MainMenu", Play.Menu);
		// Leaving play for the main menu removes the banner ad.
		Assert.True(Play.Logged("[ads] destroyBanner Ad320x53"));
		// A second start on the same data folder reads the stats the first run saved, so the one
		// cut object shows up as one total sliced.
		Play.Start(data);
		Assert.Equal(1, PersistantStats.TotalObjectsSliced);
		NoScriptErrors();
	}

	[Fact]
	public void OnGameOverTheTopSwordPlaysTheModeAgainTheBottomSwordAndBackKeyGoToTheMainMenu()
	{
		Game game = Play.Start();
		PlayHardcoreToGameOver();
		// With a score of 10 or less there is no share button.
		Play.Run(Share + Wait + Play.TopSword + Wait);
		Assert.False(Play.Logged("[sharing] showLoginDialog"));
		Assert.Equal("Playing", Play.Menu);
		Assert.Equal(Game.GameMode.Hardcore, game.CurrentMode);
		Assert.Equal(2, LogCount("Game: new Hardcore game"));

		WaitForGameOver();
		// Both the bottom sword here and the back key at 320 lead from game over to the main menu.
		Play.Run(Play.BottomSword + "\nwait 2");
		Assert.Equal("MainMenu", Play.Menu);

		PlayHardcoreToGameOver();
		Play.Run("back\nwait 2");
		Assert.Equal("MainMenu", Play.Menu);
		NoScriptErrors();
	}

	[Fact]
	public void TheShareButtonSignsInAndPostsAScoreAboveTen()
	{
		Game game = Play.Start();
		// Two dice push the score past ten, which is the condition for the share button to appear.
		PlayHardcoreToGameOver(2);
		Assert.True(game.Score > 10);
		Play.Run(Share + Wait);
		Assert.True(Play.Logged("[sharing] signed in"));
		Assert.True(Play.Logged("[sharing] post message=\"I just got a score of " + game.Score + " in Hardcore Mode of"));
		NoScriptErrors();
	}

	[Fact]
	public void TheMusicAndSoundTogglesSetTheVolumesAndAreKeptAcrossRuns()
	{
		string data = Play.NewDataDir();
		Play.Start(data);
		Assert.True(Channel("Audio2D Music").isPlaying);
		Assert.Equal("music", Channel("Audio2D Music").clip.name);
		// Both toggles are tapped in one script. Each mutes its own channel.
		Play.Run(Music + "\n" + Sound + Wait);
		Assert.Equal(0f, Channel("Audio2D Music").volume);
		Assert.Equal(0f, Channel("Audio2D OneShots").volume);

		Play.Start(data);
		// The default of 1 passed to GetInt means a missing key would fail the check, so the
		// stored 0 must really have been saved.
		Assert.Equal(0, PlayerPrefs.GetInt("enableMusic", 1));
		Assert.Equal(0, PlayerPrefs.GetInt("enableSound", 1));
		Assert.Equal(0f, Channel("Audio2D Music").volume);
		// Toggling again restores full volume. The default of 0 at 355 likewise requires the
		// stored 1 to exist.
		Play.Run(Music + "\n" + Sound + Wait);
		Assert.Equal(1f, Channel("Audio2D Music").volume);
		Assert.Equal(1f, Channel("Audio2D OneShots").volume);
		Assert.Equal(1, PlayerPrefs.GetInt("enableMusic", 0));
		NoScriptErrors();
	}

	[Fact]
	public void TheHelpButtonOpensTheTutorialAndATapOrTheBackKeyClosesIt()
	{
		Play.Start();
		Play.Run(Help + Wait);
		Assert.True((bool)Ui("instructionsVisible"));
		Assert.NotNull(Ui("instructionsTexture"));
		Play.Run("tap 512 384" + Wait);
		Assert.False((bool)Ui("instructionsVisible"));
		Assert.Equal("MainMenu", Play.Menu);

		// The back key closes the tutorial without requesting a quit.
		Play.Run(Help + Wait + "back" + Wait);
		Assert.False((bool)Ui("instructionsVisible"));
		Assert.False(EngineHost.QuitRequested);
		NoScriptErrors();
	}

	[Fact]
	public void ThePurchaseFailsUnpaidATestPurchaseTurnsTheAdsOffAndARefundOn()
	{
		string data = Play.NewDataDir();
		Play.Start(data);
		Assert.True(Constants.BillingSupported);
		// The first purchase is not made to succeed, so it fails and ads stay on.
		Play.Run(RemoveAds + Wait);
		Assert.True(Play.Logged("[billing] purchase failed"));
		Assert.Equal("Purchase Failed", Shown("pNotificationString"));
		Assert.True(Constants.displayAds);

		// Only the next purchase is made to succeed. After four seconds the same button is tapped
		// again.
		IABAndroid.TestSucceedNextPurchase();
		Play.Run("wait 4\n" + RemoveAds + Wait);
		Assert.Equal("Ads Disabled", Shown("pNotificationString"));
		Assert.False(Constants.displayAds);
		// A successful purchase hides the remove-ads button by scaling it to zero.
		Assert.Equal(Vector2.zero, ((InterfaceButton)Ui("removeAdsButton")).Scale);

		// No ads once they are off, in the next run too.
		Play.Start(data);
		Play.StartMode(Game.GameMode.Training);
		Assert.False(Play.Logged("[ads] displayFullScreenAd"));
		Assert.False(Play.Logged("[ads] createBanner"));

		// A refund of the same product id turns ads back on and shows its own notice.
		IABAndroid.TestRefund(RemoveAdsProduct);
		Play.Run(Wait);
		Assert.Equal("Ads Enabled", Shown("pNotificationString"));
		Assert.True(Constants.displayAds);
		NoScriptErrors();
	}

	[Fact]
	public void ALoadedAdIsShownBeforeModeSelectAndABannerDuringPlay()
	{
		Play.Start();
		// The full-screen ad is loaded during the start. The top sword shows it, and the info
		// panel stays hidden until two seconds later.
		Assert.True(Play.Logged("[ads] full-screen ad loaded"));
		Play.Run(Play.TopSword + Wait);
		Assert.True(Play.Logged("[ads] displayFullScreenAd"));
		Assert.False(((InterfaceContainer)Ui("infoPanelContainer")).Visible);
		Play.Run("wait 2");
		Assert.True(((InterfaceContainer)Ui("infoPanelContainer")).Visible);
		// Back and at once to mode select again, before the next ad has loaded: the panels show without one.
		Play.Run("back\nwait 0.75\n" + Play.TopSword + Wait);
		Assert.True(((InterfaceContainer)Ui("infoPanelContainer")).Visible);
		// The play button starts the game, and a banner is created for play.
		Play.Run(Play.PlayButton + Wait);
		Assert.Equal("Playing", Play.Menu);
		Assert.True(Play.Logged("[ads] createBanner"));
		NoScriptErrors();
	}

	[Fact]
	public void TheLeaderboardButtonsSignInFirstThenOpenTheAchievementsAndTheModesLeaderboard()
	{
		Play.Start();
		// Saved data of player-1 from an earlier run: an unlocked achievement, loaded and reported on sign-in.
		string unlock = "[leaderboards] unlockAchievement " + Achievement.RankInitiate.ID + " for player-1";
		// An achievement is saved as a float under the player id, an underscore and the
		// achievement id.
		PlayerPrefs.SetFloat("player-1_" + Achievement.RankInitiate.ID, 1f);
		Play.Run(Play.BottomSword + Wait);
		Assert.True(Play.Logged("[leaderboards] signed in as player-1"));
		Assert.Equal(1, LogCount(unlock));
		// Once the player is signed in, the same bottom sword opens achievements instead of
		// signing in.
		Play.Run(Play.BottomSword + Wait);
		Assert.True(Play.Logged("[leaderboards] launchAchievements for player-1"));
		// The panel's leaderboard button opens the Samurai leaderboard.
		Play.Run(Play.TopSword + "\nwait 4\n" + Play.LeaderboardButton + Wait);
		Assert.True(Play.Logged("[leaderboards] launchLeaderboard " + Constants.LeaderboardSamuraiMode + " for player-1"));

		// Signed in, a game's end saves under the player's id and submits.
		Play.Run("back\nwait 2");
		PlayHardcoreToGameOver();
		// Stats keys join the player id to the stat name with no separator, unlike achievement
		// keys.
		Assert.Equal(1, PlayerPrefs.GetInt("player-1totalGamesPlayed"));
		Assert.Equal(2, LogCount(unlock));
		Assert.True(Play.Logged("[leaderboards] submitScore 0 to leaderboard " + Constants.LeaderboardHardcoreMode));
		Assert.True(Play.Logged("to leaderboard " + Constants.LeaderboardLongestDiceChain + " for player-1"));
		Assert.True(Play.Logged("to leaderboard " + Constants.LeaderboardTotalDiced + " for player-1"));

		// Not signed in, the mode panel's leaderboard button signs in.
		Play.Start();
		Play.Run(Play.TopSword + "\nwait 4\n" + Play.LeaderboardButton + Wait);
		Assert.True(Play.Logged("[leaderboards] signed in as player-1"));
		Assert.False(Play.Logged("[leaderboards] launchLeaderboard"));
		NoScriptErrors();
	}

	[Fact]
	public void SlicesProgressTheRankAndCookAchievementsWhichSurviveARestart()
	{
		string data = Play.NewDataDir();
		Play.Start(data);
		// Both counters are set to 499, so a single dice brings each to 500 and unlocks both
		// achievements.
		PlayerPrefs.SetInt("totalObjectsSliced", 499);
		PlayerPrefs.SetInt("totalObjectsPartiallyDiced", 499);
		Play.Start(data);
		Play.StartMode(Game.GameMode.Training);
		Play.Dice(Play.WaitForObject(o => true));
		Play.Run("wait 0.5");
		Assert.Equal("Achievement Unlocked Rank: Initiate", Shown("notificationString"));
		// The second notification appears only after the first has been shown for a while.
		Play.Run("wait 4");
		Assert.Equal("Achievement Unlocked Cook", Shown("notificationString"));
		// The run is left through the pause menu so the stats are saved before the restart.
		Play.Run(Play.PauseButton + Wait + Play.BottomSword + "\nwait 2");

		Play.Start(data);
		Assert.Equal(500, PersistantStats.TotalObjectsSliced);
		// With no player signed in, the achievement key has an empty player id and begins with the
		// underscore.
		Assert.Equal(1f, PlayerPrefs.GetFloat("_" + Achievement.RankInitiate.ID));
		Assert.Equal(1f, PlayerPrefs.GetFloat("_" + Achievement.Cook.ID));
		NoScriptErrors();
	}

	[Fact]
	public void SigningInOnTheFirstRunMovesTheLegacyStatsToThePlayerOnce()
	{
		// Unprefixed stats saved before per-player keys, and no earlier session.
		string data = Play.NewDataDir(), signIn = "wait 2\n" + Play.BottomSword + Wait;
		EngineHost.Reset(data);
		// The legacy counts give index 0 the value 600, serialized under the unprefixed key.
		IndexedCount byType = new IndexedCount();
		byType.Add(0, 600);
		PlayerPrefs.SetInt("totalObjectsSliced", 600);
		PlayerPrefs.SetString("totalObjectsSlicedByType", byType.Serialize());
		// RunPlayer returns the run's output as text, and the unlock line in it shows that the
		// migrated count reached the achievement.
		string output = Play.RunPlayer(data, signIn);
		Assert.Contains("[leaderboards] unlockAchievement " + Achievement.RankInitiate.ID + " for player-1", output);
		// Resetting on the same data folder reloads the saved preferences for the checks below.
		EngineHost.Reset(data);
		Assert.Equal(600, PlayerPrefs.GetInt("player-1totalObjectsSliced"));
		Assert.Equal(byType.Serialize(), PlayerPrefs.GetString("player-1totalObjectsSlicedByType", null));

		// A later session migrates nothing again.
		PlayerPrefs.SetInt("totalObjectsSliced", 700);
		Assert.Contains("[leaderboards] signed in as player-1", Play.RunPlayer(data, signIn));
		EngineHost.Reset(data);
		Assert.Equal(600, PlayerPrefs.GetInt("player-1totalObjectsSliced"));
	}

	[Fact]
	public void TheBackKeyLeavesModeSelectThenQuitsOnTheMainMenu()
	{
		Play.Start();
		// The back key on mode select returns to the main menu without quitting. The next back key
		// on the main menu requests the quit.
		Play.Run(Play.TopSword + "\nwait 4\nback\nwait 2");
		Assert.Equal("MainMenu", Play.Menu);
		Assert.False(EngineHost.QuitRequested);
		Play.Run("back");
		Assert.True(EngineHost.QuitRequested);
		NoScriptErrors();
	}

	[Fact]
	public void ModeSelectWithoutANetworkSaysThereIsNoConnection()
	{
		Play.Start();
		// Reachability is switched off after the start and before mode select is opened.
		EngineHost.Reachability = NetworkReachability.NotReachable;
		Play.Run(Play.TopSword + Wait);
		Assert.Equal("No Connection Check your network", Shown("notificationString"));
		Assert.False(Play.Logged("[ads] displayFullScreenAd"));
		NoScriptErrors();
	}

	[Fact]
	public void FPSCounterAndLayerCameraRunInTheGameScene()
	{
		Play.Start();
		// Single throws unless exactly one FPSCounter is present in the scene.
		Assert.Equal("30.00", Play.Field(EngineHost.FindAll<FPSCounter>().Single(), "m_fps_text"));
		Camera camera = Game.Instance.VeggieCamera;
		// The mask keeps only the veggie layer's bit, and the depth equals the layer number. For
		// example, layer 8 would give mask 256 and depth 8.
		Assert.Equal(1 << Constants.VeggieLayer, camera.cullingMask);
		Assert.Equal((float)Constants.VeggieLayer, camera.depth);
		NoScriptErrors();
	}
}
