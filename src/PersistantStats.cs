/*
 * Holds the player's lifetime stats in static fields, loaded from PlayerPrefs under keys prefixed
 * with the Game Center id when the class is first used, and written back only when SavePlayerData
 * is called. The Add methods raise the totals and the per-type IndexedCount tallies, and the slice
 * and partial-dice totals also drive rank achievement progress. Two dirty flags mark the longest
 * dice chain and the fully diced total for the leaderboard submit handler, which reports them and
 * clears the flags. LoadLegacyData reads the same stats from keys with no id prefix.
 */
using UnityEngine;

public static class PersistantStats
{
	/// <summary>
	/// Read from the "hasRun" key before the constructor writes it, so it stays true for the whole
	/// first session.
	/// </summary>
	private static bool isFirstRun;

	private static int totalGamesPlayed;

	private static float totalTimePlayed;

	private static int totalScore;

	private static int totalObjectsSliced;

	private static int totalObjectsPartiallyDiced;

	private static int totalObjectsFullyDiced;

	/// <summary>
	/// Per-type tallies; each load replaces them with new objects, so references taken from the
	/// ByType properties before a reload keep the old counts.
	/// </summary>
	private static IndexedCount totalObjectsSlicedByType;

	private static IndexedCount totalObjectsPartiallyDicedByType;

	private static IndexedCount totalObjectsFullyDicedByType;

	/// <summary>
	/// Set by AddObjectFullyDiced and cleared once OnSubmitGameCenterInformation reports the total.
	/// </summary>
	private static bool totalObjectsFullyDicedDirty;

	private static int largestSliceCombo;

	private static int largestDiceCombo;

	/// <summary>
	/// Set only through the LargestDiceChain setter; loading writes the field directly and so never
	/// marks it.
	/// </summary>
	private static bool largestDiceChainDirty;

	private static int largestDiceChain;

	/// <summary>
	/// Prefix for every key read and written; SavePlayerData uses the id captured by the last
	/// LoadPlayerData, even if Game.GameCenterID has changed since.
	/// </summary>
	private static string loadedGCID;

	public static bool IsFirstRun
	{
		get
		{
			return isFirstRun;
		}
	}

	public static int TotalGamesPlayed
	{
		get
		{
			return totalGamesPlayed;
		}
		set
		{
			totalGamesPlayed = value;
		}
	}

	public static float TotalTimePlayed
	{
		get
		{
			return totalTimePlayed;
		}
		set
		{
			totalTimePlayed = value;
		}
	}

	public static int TotalScore
	{
		get
		{
			return totalScore;
		}
		set
		{
			totalScore = value;
		}
	}

	public static int TotalObjectsSliced
	{
		get
		{
			return totalObjectsSliced;
		}
		set
		{
			totalObjectsSliced = value;
		}
	}

	/// <summary>
	/// Maps to the partially diced count; setting it skips the rank achievement updates that
	/// AddObjectPartiallyDiced makes.
	/// </summary>
	public static int TotalObjectsDiced
	{
		get
		{
			return totalObjectsPartiallyDiced;
		}
		set
		{
			totalObjectsPartiallyDiced = value;
		}
	}

	/// <summary>
	/// No setter: the total changes only through AddObjectFullyDiced or a load.
	/// </summary>
	public static int TotalObjectsFullyDiced
	{
		get
		{
			return totalObjectsFullyDiced;
		}
	}

	public static IndexedCount TotalObjectsSlicedByType
	{
		get
		{
			return totalObjectsSlicedByType;
		}
	}

	public static IndexedCount TotalObjectsPartiallyDicedByType
	{
		get
		{
			return totalObjectsPartiallyDicedByType;
		}
	}

	public static IndexedCount TotalObjectsFullyDicedByType
	{
		get
		{
			return totalObjectsFullyDicedByType;
		}
	}

	public static int LargestSliceCombo
	{
		get
		{
			return largestSliceCombo;
		}
		set
		{
			largestSliceCombo = value;
		}
	}

	public static int LargestDiceCombo
	{
		get
		{
			return largestDiceCombo;
		}
		set
		{
			largestDiceCombo = value;
		}
	}

	public static int LargestDiceChain
	{
		get
		{
			return largestDiceChain;
		}
		set
		{
			largestDiceChain = value;
			largestDiceChainDirty = true;
		}
	}

	/// <summary>
	/// Looks only at the unprefixed slice total; a stored 0 counts as no legacy data.
	/// </summary>
	public static bool HasLegacyData
	{
		get
		{
			return PlayerPrefs.GetInt("totalObjectsSliced", 0) > 0;
		}
	}

	static PersistantStats()
	{
		totalObjectsFullyDicedDirty = false;
		largestDiceChainDirty = false;
		loadedGCID = string.Empty;
		// The flag is read and set before loading, and LoadPlayerData reads Game.GameCenterID, so
		// the class's first use decides which player's data is loaded.
		isFirstRun = (PlayerPrefs.GetInt("hasRun", 0) == 0);
		PlayerPrefs.SetInt("hasRun", 1);
		PersistantStats.LoadPlayerData();
		// From here on, submit requests raised by Game report the dirty leaderboard values.
		Game.OnSubmitGameCenterInformation += new Game.CommitChangesDelegate(PersistantStats.OnSubmitGameCenterInformation);
	}

	public static void AddObjectSliced(int objectType, int amount)
	{
		// The old total is kept so ObjectsSlicedCountChanged can skip ranks already passed before
		// this call.
		int oldObjectsSliced = PersistantStats.totalObjectsSliced;
		PersistantStats.totalObjectsSliced += amount;
		PersistantStats.ObjectsSlicedCountChanged(oldObjectsSliced);
		PersistantStats.totalObjectsSlicedByType.Add(objectType, amount);
	}

	/// <summary>
	/// Each rank is updated only while the previous total was below its threshold, and progress can
	/// exceed 1: from 499, adding 3 sets Initiate to 502/500 = 1.004 and Journeyman to 0.2008, and
	/// later calls skip Initiate.
	/// </summary>
	private static void ObjectsSlicedCountChanged(int oldObjectsSliced)
	{
		if (oldObjectsSliced < 500)
		{
			Achievement.RankInitiate.SetProgress(PersistantStats.totalObjectsSliced / 500f);
		}
		if (oldObjectsSliced < 2500)
		{
			Achievement.RankJourneyman.SetProgress(PersistantStats.totalObjectsSliced / 2500f);
		}
		if (oldObjectsSliced < 10000)
		{
			Achievement.RankAssassin.SetProgress(PersistantStats.totalObjectsSliced / 10000f);
		}
		if (oldObjectsSliced < 50000)
		{
			Achievement.RankShogun.SetProgress(PersistantStats.totalObjectsSliced / 50000f);
		}
	}

	public static void AddObjectPartiallyDiced(int objectType, int amount)
	{
		int oldObjectsDiced = PersistantStats.totalObjectsPartiallyDiced;
		PersistantStats.totalObjectsPartiallyDiced += amount;
		PersistantStats.ObjectsPartiallyDicedChanged(oldObjectsDiced);
		PersistantStats.totalObjectsPartiallyDicedByType.Add(objectType, amount);
	}

	/// <summary>
	/// Same threshold scheme as ObjectsSlicedCountChanged, at 500, 2500, 10000 and 50000 partial
	/// dices.
	/// </summary>
	private static void ObjectsPartiallyDicedChanged(int oldObjectsDiced)
	{
		if (oldObjectsDiced < 500)
		{
			Achievement.Cook.SetProgress(PersistantStats.totalObjectsPartiallyDiced / 500f);
		}
		if (oldObjectsDiced < 2500)
		{
			Achievement.Chef.SetProgress(PersistantStats.totalObjectsPartiallyDiced / 2500f);
		}
		if (oldObjectsDiced < 10000)
		{
			Achievement.Artist.SetProgress(PersistantStats.totalObjectsPartiallyDiced / 10000f);
		}
		if (oldObjectsDiced < 50000)
		{
			Achievement.JuliaChild.SetProgress(PersistantStats.totalObjectsPartiallyDiced / 50000f);
		}
	}

	/// <summary>
	/// Fully diced totals feed no achievement here, only the leaderboard flag.
	/// </summary>
	public static void AddObjectFullyDiced(int objectType, int amount)
	{
		PersistantStats.totalObjectsFullyDiced += amount;
		PersistantStats.totalObjectsFullyDicedByType.Add(objectType, amount);
		PersistantStats.totalObjectsFullyDicedDirty = true;
	}

	/// <summary>
	/// Reads the unprefixed keys; each by-type tally missing from PlayerPrefs starts empty, and
	/// missing numbers read as 0.
	/// </summary>
	public static void LoadLegacyData()
	{
		if (PlayerPrefs.HasKey("totalObjectsSlicedByType"))
		{
			PersistantStats.totalObjectsSlicedByType = IndexedCount.FromString(PlayerPrefs.GetString("totalObjectsSlicedByType", null));
		}
		else
		{
			PersistantStats.totalObjectsSlicedByType = new IndexedCount();
		}
		if (PlayerPrefs.HasKey("totalObjectsPartiallyDicedByType"))
		{
			PersistantStats.totalObjectsPartiallyDicedByType = IndexedCount.FromString(PlayerPrefs.GetString("totalObjectsPartiallyDicedByType", null));
		}
		else
		{
			PersistantStats.totalObjectsPartiallyDicedByType = new IndexedCount();
		}
		if (PlayerPrefs.HasKey("totalObjectsFullyDicedByType"))
		{
			PersistantStats.totalObjectsFullyDicedByType = IndexedCount.FromString(PlayerPrefs.GetString("totalObjectsFullyDicedByType", null));
		}
		else
		{
			PersistantStats.totalObjectsFullyDicedByType = new IndexedCount();
		}
		PersistantStats.largestDiceCombo = PlayerPrefs.GetInt("largestDiceCombo");
		PersistantStats.totalGamesPlayed = PlayerPrefs.GetInt("totalGamesPlayed");
		PersistantStats.totalTimePlayed = PlayerPrefs.GetFloat("totalTimePlayed");
		PersistantStats.totalObjectsSliced = PlayerPrefs.GetInt("totalObjectsSliced");
		PersistantStats.totalObjectsFullyDiced = PlayerPrefs.GetInt("totalObjectsFullyDiced");
		PersistantStats.totalObjectsPartiallyDiced = PlayerPrefs.GetInt("totalObjectsPartiallyDiced");
		PersistantStats.largestSliceCombo = PlayerPrefs.GetInt("largestSliceCombo");
		PersistantStats.totalScore = PlayerPrefs.GetInt("totalScore", 0);
		PersistantStats.largestDiceChain = PlayerPrefs.GetInt("largestDiceChain", 0);
		// Passing 0 as the old total makes every rank threshold apply, so all eight achievements
		// are set from the loaded totals.
		PersistantStats.ObjectsSlicedCountChanged(0);
		PersistantStats.ObjectsPartiallyDicedChanged(0);
	}

	/// <summary>
	/// Same fields as LoadLegacyData but under keys prefixed with the current Game.GameCenterID,
	/// and without refreshing achievement progress.
	/// </summary>
	public static void LoadPlayerData()
	{
		PersistantStats.loadedGCID = Game.GameCenterID;
		if (PlayerPrefs.HasKey(PersistantStats.loadedGCID + "totalObjectsSlicedByType"))
		{
			PersistantStats.totalObjectsSlicedByType = IndexedCount.FromString(PlayerPrefs.GetString(PersistantStats.loadedGCID + "totalObjectsSlicedByType", null));
		}
		else
		{
			PersistantStats.totalObjectsSlicedByType = new IndexedCount();
		}
		if (PlayerPrefs.HasKey(PersistantStats.loadedGCID + "totalObjectsPartiallyDicedByType"))
		{
			PersistantStats.totalObjectsPartiallyDicedByType = IndexedCount.FromString(PlayerPrefs.GetString(PersistantStats.loadedGCID + "totalObjectsPartiallyDicedByType", null));
		}
		else
		{
			PersistantStats.totalObjectsPartiallyDicedByType = new IndexedCount();
		}
		if (PlayerPrefs.HasKey(PersistantStats.loadedGCID + "totalObjectsFullyDicedByType"))
		{
			PersistantStats.totalObjectsFullyDicedByType = IndexedCount.FromString(PlayerPrefs.GetString(PersistantStats.loadedGCID + "totalObjectsFullyDicedByType", null));
		}
		else
		{
			PersistantStats.totalObjectsFullyDicedByType = new IndexedCount();
		}
		// Ints read with no default come back as 0 when the key is missing, so a new id starts
		// from zero stats.
		PersistantStats.largestDiceCombo = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "largestDiceCombo");
		PersistantStats.totalGamesPlayed = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "totalGamesPlayed");
		PersistantStats.totalTimePlayed = PlayerPrefs.GetFloat(PersistantStats.loadedGCID + "totalTimePlayed");
		PersistantStats.totalObjectsSliced = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "totalObjectsSliced");
		PersistantStats.totalObjectsFullyDiced = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "totalObjectsFullyDiced");
		PersistantStats.totalObjectsPartiallyDiced = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "totalObjectsPartiallyDiced");
		PersistantStats.largestSliceCombo = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "largestSliceCombo");
		PersistantStats.totalScore = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "totalScore", 0);
		PersistantStats.largestDiceChain = PlayerPrefs.GetInt(PersistantStats.loadedGCID + "largestDiceChain", 0);
	}

	/// <summary>
	/// Writes every loaded stat back under loadedGCID; the dirty flags are left untouched, so
	/// leaderboard reporting stays separate from saving.
	/// </summary>
	public static void SavePlayerData()
	{
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "largestDiceCombo", PersistantStats.largestDiceCombo);
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "totalObjectsFullyDiced", PersistantStats.totalObjectsFullyDiced);
		PlayerPrefs.SetString(PersistantStats.loadedGCID + "totalObjectsFullyDicedByType", PersistantStats.totalObjectsFullyDicedByType.Serialize());
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "totalObjectsSliced", PersistantStats.totalObjectsSliced);
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "totalObjectsPartiallyDiced", PersistantStats.totalObjectsPartiallyDiced);
		PlayerPrefs.SetString(PersistantStats.loadedGCID + "totalObjectsSlicedByType", PersistantStats.totalObjectsSlicedByType.Serialize());
		PlayerPrefs.SetString(PersistantStats.loadedGCID + "totalObjectsPartiallyDicedByType", PersistantStats.totalObjectsPartiallyDicedByType.Serialize());
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "largestSliceCombo", PersistantStats.largestSliceCombo);
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "totalGamesPlayed", PersistantStats.totalGamesPlayed);
		PlayerPrefs.SetFloat(PersistantStats.loadedGCID + "totalTimePlayed", PersistantStats.totalTimePlayed);
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "totalScore", PersistantStats.totalScore);
		PlayerPrefs.SetInt(PersistantStats.loadedGCID + "largestDiceChain", PersistantStats.largestDiceChain);
	}

	public static void OnSubmitGameCenterInformation(bool all)
	{
		// With all set, both scores are reported whatever the flags say; otherwise only the
		// changed ones are, and each flag clears after its report call.
		if (all || PersistantStats.largestDiceChainDirty)
		{
			// Leaderboard ids are passed as strings.
			Game.ReportScore(PersistantStats.largestDiceChain, Constants.LeaderboardLongestDiceChain.ToString());
			PersistantStats.largestDiceChainDirty = false;
		}
		if (all || PersistantStats.totalObjectsFullyDicedDirty)
		{
			Game.ReportScore(PersistantStats.totalObjectsFullyDiced, Constants.LeaderboardTotalDiced.ToString());
			PersistantStats.totalObjectsFullyDicedDirty = false;
		}
	}
}
