/*
 * Holds one mode's rules and the state of the game being played. The constructor fixes the lives,
 * timer, launch count, hazards and leaderboard from the mode, and Begin resets the counters. Game
 * drives it through Update on each playing frame and through the object event handlers. The
 * handlers count slices, dices and chains, award points and take lives. LoseLife or the timer
 * calls Game.GameOver, which calls End to store records. Each handler returns early once running
 * is false, so nothing scores or costs a life after the game ends or unloads.
 */
using UnityEngine;

/// <summary>
/// The rules of one game mode: what it launches, its lives or timer, what costs a life, how it
/// scores and ends, its records and the stats of the game just played.
/// </summary>
public class GameLogic
{
	/// <summary>
	/// The cuts in one stroke needed for the stroke bonus, the number of peppers in a match, and
	/// the points for each step of the match chain.
	/// </summary>
	private const int C_COMBO_CUTS = 3;
	private const int C_MATCH_SIZE = 3;
	private const int C_MATCH_POINTS = 10;

	public readonly Game.GameMode Mode;
	public readonly int LifeCount;
	public readonly int LeaderboardID;

	private readonly float timeLimit;
	private readonly int launchesPerSpawn = 1;
	private readonly bool launchesHazards;

	private bool running;
	private int livesRemaining;
	private float timeLeft;
	private float timePlayed;
	private float spawnTimer;

	private int objectsSliced;
	private int objectsDiced;
	private int diceChain;
	private int longestDiceChain;
	private int strokeCuts;
	private int strokeDiced;

	private ObjectEventQueue peppers = new ObjectEventQueue(C_MATCH_SIZE);
	private int pepperCount;
	private int comboChain;

	private int passTypeID;

	public GameLogic(Game.GameMode mode)
	{
		Mode = mode;
		switch (mode)
		{
			case Game.GameMode.Samurai:
				LifeCount = 3;
				launchesHazards = true;
				LeaderboardID = Constants.LeaderboardSamuraiMode;
				break;
			case Game.GameMode.Chaos:
				LifeCount = 3;
				launchesHazards = true;
				launchesPerSpawn = 3;
				LeaderboardID = Constants.LeaderboardTurboMode;
				break;
			case Game.GameMode.Hardcore:
				LifeCount = 1;
				launchesHazards = true;
				LeaderboardID = Constants.LeaderboardHardcoreMode;
				break;
			case Game.GameMode.Harmony:
				timeLimit = 60f;
				LeaderboardID = Constants.LeaderboardHarmonyMode;
				break;
			case Game.GameMode.Match:
				timeLimit = 90f;
				LeaderboardID = Constants.LeaderboardMatchMode;
				break;
			case Game.GameMode.Sort:
				LifeCount = 3;
				LeaderboardID = Constants.LeaderboardBucketMode;
				break;
		}
	}

	public bool EnableScoreboard { get { return true; } }
	public bool ShowLives { get { return LifeCount > 0; } }
	public bool EnableTimer { get { return timeLimit > 0; } }
	public bool IsRunning { get { return running; } }
	public int LivesRemaining { get { return livesRemaining; } }
	public float TimeLeft { get { return timeLeft; } }

	/// <summary>
	/// Kept per mode and per signed-in player.
	/// </summary>
	public int HighScore
	{
		get { return PlayerPrefs.GetInt(HighScoreKey, 0); }
		private set { PlayerPrefs.SetInt(HighScoreKey, value); }
	}

	/// <summary>
	/// The key is kept per player and per mode: signed out in Samurai it is "highScoreSamurai", and
	/// signed in it has the player ID in front.
	/// </summary>
	private string HighScoreKey { get { return Game.GameCenterID + "highScore" + Mode; } }

	private GameSettings Settings { get { return Game.Instance.Settings; } }

	public void Begin()
	{
		running = true;
		livesRemaining = LifeCount;
		timeLeft = timeLimit;
		timePlayed = 0f;
		// The first launch comes one full interval after Begin.
		spawnTimer = Settings.SpawnInterval;
		objectsSliced = objectsDiced = diceChain = longestDiceChain = strokeCuts = strokeDiced = 0;
		peppers.Clear();
		pepperCount = comboChain = 0;

		if (Mode == Game.GameMode.Sort)
		{
			SliceableObject pass = Game.Instance.PickVeggie();
			passTypeID = pass.TypeID;
			Game.Instance.AnnounceScreenMessage("Let the " + pass.name + " pass", Color.white, null);
		}
	}

	/// <summary>
	/// Ends the mode's game without the game-over records, as when it is left from the pause menu.
	/// </summary>
	public void Unload()
	{
		running = false;
	}

	public void Update(float dt)
	{
		timePlayed += dt;
		if (EnableTimer)
		{
			// Clamped at zero: with 0.01 seconds left and a 0.016 second frame, the time reaches 0
			// and the game is over, and the return skips this frame's spawn.
			timeLeft = Mathf.Max(0f, timeLeft - dt);
			if (timeLeft == 0f)
			{
				Game.Instance.GameOver();
				return;
			}
		}

		spawnTimer -= dt;
		if (spawnTimer <= 0f)
		{
			// Adding the interval keeps the cadence: a timer at -0.02 with a 1 second interval
			// becomes 0.98. At most one spawn tick happens per frame, and a launch that finds no
			// free object is skipped.
			spawnTimer += Settings.SpawnInterval;
			for (int i = 0; i < launchesPerSpawn; i++)
				Game.Instance.Launch(NextClass());
		}
	}

	private SliceableObjectClass NextClass()
	{
		// Match launches only peppers. Hazard modes launch a hazard with HazardChance, 0.15 by
		// default, and a normal veggie otherwise.
		if (Mode == Game.GameMode.Match)
			return SliceableObjectClass.ModeSpecific;
		if (launchesHazards && Random.value < Settings.HazardChance)
			return SliceableObjectClass.Hazard;
		return SliceableObjectClass.Normal;
	}

	/// <summary>
	/// Game over: the mode's high score, the lifetime totals and the mode's leaderboard.
	/// </summary>
	public void End()
	{
		running = false;
		int score = Game.Instance.Score;
		PersistantStats.TotalGamesPlayed++;
		PersistantStats.TotalScore += score;
		PersistantStats.TotalTimePlayed += timePlayed;
		// Only a strictly higher score replaces the stored best.
		if (score > HighScore)
			HighScore = score;
		if (LeaderboardID != 0)
			Game.ReportScore(score, LeaderboardID.ToString());
	}

	public string GetStatsText()
	{
		return string.Format("Score - {0}\nSliced - {1}\nDiced - {2}\nLongest Dice Chain - {3}", Game.Instance.Score, objectsSliced, objectsDiced, longestDiceChain);
	}

	private void LoseLife()
	{
		livesRemaining--;
		Game.Instance.Interface.UpdateLifeIndicators(livesRemaining);
		Debug.Log("Game: life lost, " + livesRemaining + " left");
		// Using <= ends the game on the life that reaches zero, so Hardcore ends on its first lost
		// life.
		if (livesRemaining <= 0)
			Game.Instance.GameOver();
	}

	#region Object events
	/// <summary>
	/// An object's first cut.
	/// </summary>
	public void OnSliced(SliceableObject obj)
	{
		if (!running)
			return;
		objectsSliced++;
		PersistantStats.AddObjectSliced(obj.TypeID, 1);
		SequenceCombo[] combos = Game.Instance.Combos;
		for (int i = 0; i < combos.Length; i++)
			combos[i].HandleObject(obj.TypeID);

		// A cut hazard costs a life only in modes that launch hazards. In Sort, cutting the pass
		// type costs a life. In Match, the cut feeds the pepper rule.
		if (launchesHazards && obj.Class == SliceableObjectClass.Hazard)
			LoseLife();
		else if (Mode == Game.GameMode.Sort && obj.TypeID == passTypeID)
			LoseLife();
		else if (Mode == Game.GameMode.Match)
			HandlePepper(obj.TypeID);
	}

	/// <summary>
	/// Every cut of the object or of one of its pieces.
	/// </summary>
	public void OnSlicedAndChildren(SliceableObject obj, SliceableObject origin)
	{
		if (!running)
			return;
		strokeCuts++;
		if (origin != obj)
			PersistantStats.AddObjectPartiallyDiced(obj.TypeID, 1);
		// Each cut is worth one point, except on the pass type in Sort.
		if (Mode != Game.GameMode.Sort || obj.TypeID != passTypeID)
			Game.Instance.AwardPoints(1);
	}

	public void OnDiced(SliceableObject obj, int slices)
	{
		if (!running)
			return;
		objectsDiced++;
		strokeDiced++;
		PersistantStats.AddObjectFullyDiced(obj.TypeID, 1);
		if (Mode != Game.GameMode.Sort || obj.TypeID != passTypeID)
			Game.Instance.AwardPoints(slices);

		// The chain counts diced objects in a row; OnFullyRetired breaks it when an object leaves
		// without being diced. Match leaves the dice display alone.
		diceChain++;
		longestDiceChain = Mathf.Max(longestDiceChain, diceChain);
		if (diceChain > PersistantStats.LargestDiceChain)
			PersistantStats.LargestDiceChain = diceChain;
		if (Mode != Game.GameMode.Match)
			Game.Instance.Interface.UpdateDiceCount(diceChain);
	}

	/// <summary>
	/// The object and all its pieces have left the screen.
	/// </summary>
	public void OnFullyRetired(SliceableObject obj)
	{
		if (!running)
			return;
		if (!obj.IsDiced && diceChain > 0)
		{
			diceChain = 0;
			if (Mode != Game.GameMode.Match)
				Game.Instance.Interface.UpdateDiceCount(0);
		}

		// A whole Normal object that leaves uncut costs a life in the hazard modes, and in Sort
		// too unless it is the pass type.
		if (obj.IsWhole && obj.Class == SliceableObjectClass.Normal)
		{
			if (launchesHazards || (Mode == Game.GameMode.Sort && obj.TypeID != passTypeID))
				LoseLife();
		}
	}

	/// <summary>
	/// A stroke, one touch from began to ended, that cuts three or more objects scores that many
	/// again.
	/// </summary>
	public void EndStroke()
	{
		// The lifetime bests are updated before the counts are cleared for the next stroke.
		PersistantStats.LargestSliceCombo = Mathf.Max(PersistantStats.LargestSliceCombo, strokeCuts);
		PersistantStats.LargestDiceCombo = Mathf.Max(PersistantStats.LargestDiceCombo, strokeDiced);
		int cuts = strokeCuts;
		strokeCuts = strokeDiced = 0;
		if (cuts > 0)
			Debug.Log("Game: stroke cut " + cuts + ", score " + Game.Instance.Score);
		// Example: a stroke with 4 cuts has already earned 4 points in OnSlicedAndChildren and
		// gets 4 more here, plus a "Combo x4" message; 2 cuts get no bonus.
		if (cuts >= C_COMBO_CUTS)
		{
			Game.Instance.AwardPoints(cuts);
			Game.Instance.AnnounceScreenMessage("Combo x" + cuts, Color.yellow, null);
		}
	}

	public void OnScoreChanged(int score)
	{
		// The else-if chain means only the current mode's achievement is checked.
		if (Mode == Game.GameMode.Match && score >= Constants.MatchMasterScore)
			Achievement.MatchMaster.SetProgress(1f);
		else if (Mode == Game.GameMode.Sort && score >= Constants.SortMasterScore)
			Achievement.SortMaster.SetProgress(1f);
		else if (Mode == Game.GameMode.Chaos && score >= Constants.KeepingYourCoolScore)
			Achievement.KeepingYourCool.SetProgress(1f);
	}
	#endregion

	#region Match
	/// <summary>
	/// The last three peppers cut are a match when they share a colour, the wild pepper standing
	/// for any colour; a pepper of another colour ends the combo chain.
	/// </summary>
	private void HandlePepper(int typeID)
	{
		// Example with red only: the first pepper sets pepperCount to 1, the second sets it to 2,
		// the third starts the chain at 1 for 10 points, and a fourth gives chain 2 for 20. A
		// green pepper after that fails the check and resets the chain.
		if (!SharesColour(typeID))
		{
			pepperCount = 0;
			if (comboChain > 0)
			{
				comboChain = 0;
				Game.Instance.Interface.UpdateComboChainCount(0);
			}
		}

		// The new pepper is recorded and counted in both branches, so after a mismatch it starts
		// the next run at 1.
		peppers.RecordEvent(typeID);
		if (pepperCount < C_MATCH_SIZE - 1)
			pepperCount++;
		else
		{
			comboChain++;
			Game.Instance.Interface.UpdateComboChainCount(comboChain);
			Game.Instance.AwardPoints(C_MATCH_POINTS * comboChain);
		}
	}

	private bool SharesColour(int typeID)
	{
		int wild = Settings.WildPepperTypeID;
		int colour = typeID;
		// Only pepperCount recorded entries are compared, and none means the new pepper shares. A
		// wild new pepper takes the colour of the next entry, and wild entries match any colour.
		for (int i = 0; i < pepperCount; i++)
		{
			int other = peppers.FromFront(i);
			if (colour == wild)
				colour = other;
			else if (other != wild && other != colour)
				return false;
		}
		return true;
	}
	#endregion
}
