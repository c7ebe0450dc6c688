// The seven game modes played from mode select by their rules: what each launches, its lives or timer, what costs a life, how it scores and ends, its leaderboard and records.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ModeTests
{
	private static readonly int[] Veggies = { Scenes.Carrot, Scenes.Tomato, Scenes.Eggplant };

	[Fact]
	public void SamuraiScoresCutsAndDiceAndEndsWhenThreeVeggiesFall()
	{
		Game game = StartSignedIn(Game.GameMode.Samurai);
		// Alone keeps other objects out of the dice stroke. Dicing one veggie gives 1 + 2 + 3 = 6
		// points and a dice chain of 1.
		Play.Dice(Play.WaitForObject(o => o.Class == SliceableObjectClass.Normal && Alone(o)));
		Assert.Equal(1 + 2 + 3, game.Score);
		Assert.Equal(1, Shown("chainCharacters"));

		// Nothing more is cut, so the game ends only after three of the veggie types have fallen.
		List<int> dropped = Watch(30f, _ => Play.Menu == "GameOver");
		Assert.Equal("GameOver", Play.Menu);
		Assert.Equal(3, dropped.Count(Veggies.Contains));
		Assert.Equal("Score - 6\nSliced - 1\nDiced - 1\nLongest Dice Chain - 1", ((StringInfo)Play.Field(game.Interface, "gameOverStatsString")).Text);
		Assert.True(Play.Logged("submitScore 6 to leaderboard " + Constants.LeaderboardSamuraiMode + " "));
		// The expected values line up by position with the eight stats: games, score, sliced,
		// diced, fully diced, longest chain, slice combo and dice combo.
		Assert.Equal(new[] { 1, 6, 1, 2, 1, 1, 2, 1 }, new[] { PersistantStats.TotalGamesPlayed, PersistantStats.TotalScore, PersistantStats.TotalObjectsSliced,
			PersistantStats.TotalObjectsDiced, PersistantStats.TotalObjectsFullyDiced, PersistantStats.LargestDiceChain, PersistantStats.LargestSliceCombo,
			PersistantStats.LargestDiceCombo });
		Assert.True(PersistantStats.TotalTimePlayed > 5f);
	}

	[Fact]
	public void ChaosLaunchesThreeAtATimeAndAStrokeThroughThreeIsACombo()
	{
		Game game = StartSignedIn(Game.GameMode.Chaos);
		// The launched objects are sorted by x, so the stroke crosses them in order. The wait at
		// 576 holds the cut until all three are indexed.
		Until(() => Play.Pool.Any(o => o.IsActive));
		List<SliceableObject> three = Play.Pool.Where(o => o.IsActive).OrderBy(o => o.Position.x).ToList();
		Assert.Equal(3, three.Count);

		Until(() => Play.Indexed().Count == 3);
		Play.Cut(three);
		Assert.All(three, o => Assert.False(o.IsWhole));
		Assert.True(Play.Logged("announced \"Combo x3\""));
		// Three cuts score one point each, and the combo adds 3 more, for 6.
		Assert.Equal(3 + 3, game.Score);
		Assert.Equal(3, PersistantStats.LargestSliceCombo);

		Watch(30f, _ => Play.Menu == "GameOver");
		Assert.Equal("GameOver", Play.Menu);
		Assert.True(Play.Logged("submitScore " + game.Score + " to leaderboard " + Constants.LeaderboardTurboMode + " "));
	}

	[Fact]
	public void HardcoreEndsAtTheFirstVeggieThatFalls()
	{
		Game game = StartSignedIn(Game.GameMode.Hardcore);
		List<int> dropped = Watch(20f, _ => Play.Menu == "GameOver");
		Assert.Equal("GameOver", Play.Menu);
		// Exactly one veggie type among the fallen objects ends Hardcore.
		Assert.Single(dropped, Veggies.Contains);
		Assert.Equal(0, game.ActiveLogic.LivesRemaining);
		Assert.True(Play.Logged("submitScore 0 to leaderboard " + Constants.LeaderboardHardcoreMode + " "));
	}

	[Fact]
	public void HarmonyLaunchesOnlyVeggiesAndEndsWhenItsMinuteRunsOut()
	{
		Game game = StartSignedIn(Game.GameMode.Harmony);
		float started = EngineHost.Time - 1f;
		Assert.InRange(Shown("timerCharacters"), 50, 59);
		Play.Cut(Play.WaitForObject(o => Alone(o)));

		HashSet<int> launched = new HashSet<int>();
		// Nothing is cut after the first veggie, so more than ten veggies fall and the score stays
		// at 1.
		List<int> dropped = Watch(70f, _ => Play.Menu == "GameOver", null, launched);
		Assert.Equal("GameOver", Play.Menu);
		Assert.InRange(EngineHost.Time - started, 59.8f, 60.4f);
		Assert.True(dropped.Count > 10);
		Assert.Subset(new HashSet<int>(Veggies), launched);
		Assert.True(Play.Logged("submitScore 1 to leaderboard " + Constants.LeaderboardHarmonyMode + " "));
	}

	[Fact]
	public void MatchLaunchesPeppersScoresThreeOfAColourWithTheWildOneAndEndsAfterNinetySeconds()
	{
		Game game = StartSignedIn(Game.GameMode.Match);
		float started = EngineHost.Time - 1f;
		Assert.InRange(Shown("timerCharacters"), 120, 129);
		// A red pepper and then the wild pepper score 1 each. A second red pepper completes three
		// of a colour, for 3 + 10 = 13 and a chain of 1.
		CutType(Scenes.RedPepper);
		CutType(Scenes.WildPepper);
		Assert.Equal(2, game.Score);
		CutType(Scenes.RedPepper);
		Assert.Equal(3 + 10, game.Score);
		Assert.Equal(1, Shown("chainCharacters"));
		Assert.Equal("Combo Chain -", ((StringInfo)Play.Field(game.Interface, "chainCountString")).Text);

		HashSet<int> launched = new HashSet<int>();
		Watch(90f, _ => Play.Menu == "GameOver", null, launched);
		Assert.Equal("GameOver", Play.Menu);
		Assert.InRange(EngineHost.Time - started, 89.8f, 90.4f);
		Assert.Subset(new HashSet<int> { Scenes.RedPepper, Scenes.GreenPepper, Scenes.YellowPepper, Scenes.WildPepper }, launched);
		Assert.True(Play.Logged("submitScore 13 to leaderboard " + Constants.LeaderboardMatchMode + " "));

		// Replaying the mode shows 13 as the best score, and the chain starts again at 0.
		Play.Run("wait 1\n" + Play.TopSword + "\nwait 1");
		Assert.Equal("Playing", Play.Menu);
		Assert.Equal(13, Shown("bestCharacters"));
		Assert.Equal(0, Shown("chainCharacters"));
	}

	[Fact]
	public void TrainingCompletesTheSceneSequenceComboNeverEndsAndIsLeftThroughThePauseMenu()
	{
		Game game = StartSignedIn(Game.GameMode.Training);
		int cuts = 0;
		// Cuts cycle through carrot, tomato and eggplant until the medley is announced, up to 15
		// cuts. The score is one point per cut plus the 15 bonus.
		for (; cuts < 15 && !Play.Logged("Veggie Medley"); cuts++)
			CutType(Veggies[cuts % 3]);
		Assert.True(Play.Logged("announced \"Veggie Medley +15\""));
		Assert.True(Play.Logged("unlockAchievement " + Achievement.FryCook.ID + " "));
		Assert.Equal(cuts + 15, game.Score);

		HashSet<int> launched = new HashSet<int>();
		// With no until condition, Watch runs the full 30 seconds. Training has no life loss and
		// no game over.
		List<int> dropped = Watch(30f, null, null, launched);
		Assert.True(dropped.Count > 10);
		Assert.Subset(new HashSet<int>(Veggies), launched);
		Assert.Equal("Playing", Play.Menu);
		Assert.False(Play.Logged("life lost"));

		Play.Run(Play.PauseButton + "\nwait 1");
		Assert.Equal("Paused", Play.Menu);
		Play.Run(Play.BottomSword + "\nwait 2");
		Assert.Equal("MainMenu", Play.Menu);
		// Leaving Training through the pause menu records no game, logs no game over and submits
		// no leaderboard score.
		Assert.False(Play.Logged("game over"));
		Assert.False(Play.Logged("to leaderboard 0 "));
		Assert.Equal(0, PersistantStats.TotalGamesPlayed);
	}

	[Fact]
	public void SortAnnouncesTheTypeToLetPassScoresTheOthersAndEndsWhenThreeOthersFall()
	{
		Game game = StartSignedIn(Game.GameMode.Sort);
		int pass = PassType;
		// The pass type's position in Veggies selects its name in the announcement.
		Assert.True(Play.Logged("announced \"Let the " + new[] { "Carrot", "Tomato", "Eggplant" }[Array.IndexOf(Veggies, pass)] + " pass\""));

		// For 15 seconds every object except the pass type is cut, so only pass-type veggies
		// should fall.
		List<int> dropped = Watch(15f, null, o => o.TypeID != pass);
		Assert.Contains(pass, dropped);
		// Each fallen object of another type costs one of the three lives.
		Assert.Equal(3 - dropped.Count(t => t != pass), game.ActiveLogic.LivesRemaining);
		int score = game.Score;
		Assert.True(score > 0);

		Watch(30f, _ => Play.Menu == "GameOver");
		Assert.Equal("GameOver", Play.Menu);
		Assert.True(Play.Logged("submitScore " + score + " to leaderboard " + Constants.LeaderboardBucketMode + " "));
	}

	[Fact]
	public void InSamuraiACutVialOrAnUncutVeggieCostsALifeAndAnUndicedOneBreaksTheDiceChain()
	{
		Game game = Play.Start();
		Play.StartMode(Game.GameMode.Samurai);
		Play.Dice(Play.WaitForObject(o => o.Class == SliceableObjectClass.Normal && Alone(o)));
		Assert.Equal(1, Shown("chainCharacters"));

		// Normal objects are cut until a poison vial falls uncut. Each veggie that fell costs a
		// life, and since nothing is diced any more, the dice chain drops to 0.
		List<int> dropped = Watch(30f, d => d.Contains(Scenes.PoisonVial), o => o.Class == SliceableObjectClass.Normal);
		Assert.Contains(Scenes.PoisonVial, dropped);
		Assert.Equal(3 - dropped.Count(Veggies.Contains), game.ActiveLogic.LivesRemaining);
		Assert.Equal(0, Shown("chainCharacters"));
		Assert.False(((StringInfo)Play.Field(game.Interface, "chainCountString")).Visible);
		Assert.Equal(1, PersistantStats.LargestDiceChain);

		SliceableObject vial = null;
		// The predicate assigns vial as a side effect. The loop stops at the first whole Hazard
		// object standing alone, while normal objects go on being cut.
		Watch(30f, _ => (vial = Play.Indexed().Find(p => p.IsWhole && p.Class == SliceableObjectClass.Hazard && Alone(p))) != null, o => o.Class == SliceableObjectClass.Normal);
		int lives = game.ActiveLogic.LivesRemaining;
		Play.Cut(vial);
		Assert.Equal(lives - 1, game.ActiveLogic.LivesRemaining);
	}

	[Fact]
	public void APepperOfAnotherColourBreaksTheMatchChain()
	{
		Game game = Play.Start();
		Play.StartMode(Game.GameMode.Match);
		foreach (int pepper in new[] { Scenes.RedPepper, Scenes.RedPepper, Scenes.RedPepper, Scenes.RedPepper })
			CutType(pepper);
		// Four red peppers give 4 points plus 10 for the third and 20 for the fourth, a total of
		// 34 with a chain of 2.
		Assert.Equal(4 + 10 + 20, game.Score);
		Assert.Equal(2, Shown("chainCharacters"));

		// The green pepper scores 1, for 35, and resets the chain to 0. Two more greens complete a
		// triple: 37 + 10 = 47, with a chain of 1.
		CutType(Scenes.GreenPepper);
		Assert.Equal(35, game.Score);
		Assert.Equal(0, Shown("chainCharacters"));
		CutType(Scenes.GreenPepper);
		CutType(Scenes.GreenPepper);
		Assert.Equal(37 + 10, game.Score);
		Assert.Equal(1, Shown("chainCharacters"));
	}

	[Fact]
	public void CuttingTheTypeSortLetsPassCostsALifeAndScoresNothing()
	{
		Game game = Play.Start();
		Play.StartMode(Game.GameMode.Sort);
		SliceableObject veggie = Play.WaitForObject(o => o.TypeID == PassType && Alone(o));
		int score = game.Score, lives = game.ActiveLogic.LivesRemaining;
		Play.Cut(veggie);
		Assert.Equal(lives - 1, game.ActiveLogic.LivesRemaining);
		Assert.Equal(score, game.Score);
	}

	[Fact]
	public void TheHighScoreIsKeptPerPlayerAndNotLowered()
	{
		string data = Play.NewDataDir();
		Game game = Play.Start(data);
		Play.StartMode(Game.GameMode.Samurai);
		Play.Dice(Play.WaitForObject(o => o.Class == SliceableObjectClass.Normal && Alone(o)));
		// The first Samurai game scores 6. The replay scores 0 and must leave the best at 6.
		Watch(30f, _ => Play.Menu == "GameOver");
		Play.Run("wait 1\n" + Play.TopSword + "\nwait 1");
		Assert.Equal(6, Shown("bestCharacters"));
		Watch(30f, _ => Play.Menu == "GameOver");
		Assert.Equal("GameOver", Play.Menu);
		Assert.Equal(0, game.Score);

		// A new run on the same data folder still shows 6. After sign-in, the best is 0, because
		// the high score is kept per player.
		Play.Start(data);
		Play.StartMode(Game.GameMode.Samurai);
		Assert.Equal(6, Shown("bestCharacters"));
		Play.Run(Play.PauseButton + "\nwait 1\n" + Play.BottomSword + "\nwait 2");
		SignIn();
		Play.StartMode(Game.GameMode.Samurai);
		Assert.Equal(0, Shown("bestCharacters"));
	}

	[Fact]
	public void ScoreAchievementsAreCompletedAtTheirScoresInTheirModes()
	{
		Play.Start();
		SignIn();
		CompletedAtScore(Game.GameMode.Match, Constants.MatchMasterScore, Achievement.MatchMaster, o => true);
		CompletedAtScore(Game.GameMode.Sort, Constants.SortMasterScore, Achievement.SortMaster, o => o.TypeID != PassType);
		CompletedAtScore(Game.GameMode.Chaos, Constants.KeepingYourCoolScore, Achievement.KeepingYourCool, o => o.Class == SliceableObjectClass.Normal);
	}

	/// <summary>From the main menu: one point short the achievement is not unlocked, a cut unlocks it; then back to the main menu.</summary>
	private static void CompletedAtScore(Game.GameMode mode, int score, Achievement achievement, Func<SliceableObject, bool> cuttable)
	{
		Play.StartMode(mode);
		// The points are awarded one short of the target, so the single cut of an alone object
		// crosses the threshold.
		Game.Instance.AwardPoints(score - 1);
		Assert.False(Play.Logged("unlockAchievement " + achievement.ID + " "));
		Play.Cut(Play.WaitForObject(o => cuttable(o) && Alone(o)));
		Assert.True(Play.Logged("unlockAchievement " + achievement.ID + " "));
		Play.Run(Play.PauseButton + "\nwait 1\n" + Play.BottomSword + "\nwait 2");
	}

	/// <summary>A fresh start, signed in, then the mode.</summary>
	private static Game StartSignedIn(Game.GameMode mode)
	{
		Game game = Play.Start();
		SignIn();
		Play.StartMode(mode);
		return game;
	}

	/// <summary>From the main menu, the bottom sword signs in to the leaderboard service.</summary>
	private static void SignIn()
	{
		Play.Run(Play.BottomSword + "\nwait 1");
		Assert.True(Game.openFeint.isUserLoggedIn());
	}

	private static int PassType { get { return (int)Play.Field(Game.Instance.ActiveLogic, "passTypeID"); } }

	/// <summary>No other active object near enough for a stroke through this one to touch it.</summary>
	private static bool Alone(SliceableObject obj)
	{
		// An object counts as alone when every other active object is more than 200 units away.
		return Play.Pool.All(o => o == obj || !o.IsActive || Vector2.Distance(o.Position, obj.Position) > 200f);
	}

	/// <summary>Waits for a whole object of the type away from the others and cuts it.</summary>
	private static void CutType(int type)
	{
		Play.Cut(Play.WaitForObject(o => o.TypeID == type && Alone(o), 20f));
	}

	private static void Until(Func<bool> condition, float seconds = 10f)
	{
		// The time check runs before each frame, so the assertion fails once the given seconds
		// have passed without the condition holding.
		for (float end = EngineHost.Time + seconds; !condition(); EngineHost.Frame())
			Assert.True(EngineHost.Time < end);
	}

	/// <summary>The number shown by one of the HUD's digit rows (0 when none shows).</summary>
	private static int Shown(string digits)
	{
		// Each row is a digit place holding ten sprites, one per digit from 0 to 9. A sprite that
		// is not on the culling layer is shown.
		SpriteData[][] rows = (SpriteData[][])Play.Field(Game.Instance.Interface, digits);
		int n = 0;
		// Rows are read from last to first, so the last row is the most significant digit. For
		// example, with rows[1] showing 1 and rows[0] showing 3, n goes 1 and then 13. A row with
		// nothing shown adds no digit, and with no rows shown the result is 0.
		for (int i = rows.Length - 1; i >= 0; i--)
			for (int c = 0; c < 10; c++)
				if (rows[i][c].gObject.layer != Constants.CullingLayer)
					n = n * 10 + c;
		return n;
	}

	/// <summary>
	/// Runs frames for the time or until the condition holds, cutting each whole object that cut picks once it can be
	/// cut away from the others; gives the types of the whole objects that fell away, and collects the types launched.
	/// </summary>
	private static List<int> Watch(float seconds, Func<List<int>, bool> until, Func<SliceableObject, bool> cut = null, HashSet<int> launched = null)
	{
		// whole holds the objects last seen active and whole.
		HashSet<SliceableObject> whole = new HashSet<SliceableObject>();
		List<int> dropped = new List<int>();
		for (float end = EngineHost.Time + seconds; EngineHost.Time < end && (until == null || !until(dropped)); )
		{
			// An iteration that cuts a target runs no extra frame. At most one object is cut per
			// iteration.
			SliceableObject target = cut == null ? null : Play.Indexed().Find(p => p.IsWhole && cut(p) && Alone(p));
			if (target != null)
				Play.Cut(target);
			else
				EngineHost.Frame();
			foreach (SliceableObject o in Play.Pool)
			{
				if (o.IsActive && o.IsWhole)
				{
					whole.Add(o);
					if (launched != null)
						launched.Add(o.TypeID);
				}
				else if (whole.Remove(o) && !o.IsActive && o.IsWhole && o.Position.y < Game.Instance.Settings.BottomSpawnPositionY)
					dropped.Add(o.TypeID);
			}
		}
		return dropped;
	}
}
