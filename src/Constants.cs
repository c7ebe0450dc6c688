/*
 * Shared game-wide values: leaderboard IDs, screen scaling, layer numbers, score thresholds and an
 * ad toggle stored in PlayerPrefs.
 */
using UnityEngine;

public class Constants
{
	public const int LeaderboardSamuraiMode 		= 384973;
	public const int LeaderboardHarmonyMode 		= 384983;
	public const int LeaderboardTurboMode		 	= 435194;
	public const int LeaderboardMatchMode		 	= 435184;
	public const int LeaderboardBucketMode 		    = 435174;
	public const int LeaderboardHardcoreMode		= 916097;
	public const int LeaderboardLongestDiceChain 	= 387363;
	public const int LeaderboardTotalDiced 		    = 387373;
	
	
	/// <summary>
	/// Scale relative to a 1024x768 layout, computed once when the class initializes; a screen 2048
	/// pixels wide gives 2.0.
	/// </summary>
	public static float ScreenXScale = Screen.width / 1024.0f;
	public static float ScreenYScale = Screen.height / 768.0f;
	public static float buttonScaleX = 1.25f;
	public static float buttonScaleY = 1.25f;
	public static Vector2 offscreenPos = new Vector2(-1000,-1000);
	public static int CullingLayer = 25;
    public static int VeggieLayer = 12;
	public static bool BillingSupported = false;
	
	public const int MatchMasterScore = 7500;
	public const int SortMasterScore = 300;
	public const int KeepingYourCoolScore = 200;
	
	public static bool displayAds
	{
		get 
		{
			// An unset key reads as 1, so ads show by default; the setter stores 1 or 0.
			return PlayerPrefs.GetInt("displayAds", 1) == 1 ? true : false;
		}
		set
		{
			PlayerPrefs.SetInt("displayAds", value ? 1 : 0);
		}
	}
}
