/*
 * Keeps a fixed registry of achievements, each with a progress value up to 1, and reports
 * completed ones through Game.UnlockAchievement. The static constructor creates every achievement,
 * and each instance constructor adds itself to the shared list that the static methods walk.
 * SetProgress records progress and marks the entry dirty, and on reaching 1 it also notifies and
 * unlocks; the submission handler later resends completed entries and clears that flag.
 * LoadPlayerData builds each entry's PlayerPrefs key and restores its progress, and SavePlayerData
 * writes to those same keys, so LoadPlayerData must run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Achievement
{
	/// <summary>
	/// Filled by the instance constructor; the static methods search and iterate it in creation
	/// order.
	/// </summary>
	static List<Achievement> allAchievements;
	
	public static Achievement RankInitiate;
	public static Achievement RankJourneyman;	
	public static Achievement RankAssassin;	
	public static Achievement RankShogun;	
	public static Achievement Cook;
	public static Achievement Chef;	
	public static Achievement Artist;
	public static Achievement JuliaChild;	
	public static Achievement VeggiePest;	
	public static Achievement VeggieThug;	
	public static Achievement VeggieTerror;	
	public static Achievement Veggicide;	
	public static Achievement FeelingMellow;	
	public static Achievement FeelingRelaxed;	
	public static Achievement FeelingAtPeace;	
	public static Achievement FeelingHarmonious;	
	public static Achievement QuickAsAFox;	
	public static Achievement QuickAsACobra;		
	public static Achievement QuickAsSound;	
	public static Achievement QuickAsLight;	
	public static Achievement XMan;	
	public static Achievement FingersOFury;	
	public static Achievement WOW;	
	public static Achievement Diligence;	
	public static Achievement Concentration;	
	public static Achievement Insanity;	
	public static Achievement Precision;	
	public static Achievement TwentyTwentyVision;	
	public static Achievement GettingAllTearyEyed;	
	public static Achievement AWholeLottaGreen;	
	public static Achievement AtOneWithThePea;	
	public static Achievement YouWantMeToDoWhat;
	public static Achievement MatchMaster;
	public static Achievement SortMaster;
	public static Achievement KeepingYourCool;
	public static Achievement SecretsOut;
	public static Achievement FryCook;
	public static Achievement ImAPepperYoureAPepper;
	public static Achievement McSamurai;




	public long ID;
	public string Title;
	public bool AllowMultipleUnlocks;
	protected float progress;			// 0 to 1, 1: completed
	private bool unlocked;					// This is whether or not it's already been unlocked
	

	/// <summary>
	/// PlayerPrefs key for this entry's progress, assigned only by LoadPlayerData.
	/// </summary>
	private string dataKey;
	
	/// <summary>
	/// Set whenever progress changes; the non-submitAll pass of OnSubmitGameCenterInformation
	/// resends only entries with this flag set, then clears it.
	/// </summary>
	bool dirty;
	
	// Public API
	public Achievement(long id, string title, bool multiple)
	{
		ID = id;
		Title = title;
		AllowMultipleUnlocks = multiple;
		// Registration needs allAchievements to exist, so the static constructor creates the list
		// before it creates any achievement.
		allAchievements.Add(this);	
	}
	
	static Achievement()
	{
		allAchievements = new List<Achievement >();
		RankInitiate = new Achievement(422404, "Rank: Initiate", false);
		RankJourneyman = new Achievement(422414, "Rank: Journeyman", false);	
		RankAssassin = new Achievement(422434, "Rank: Assassin", false);	
		RankShogun = new Achievement(422444, "Rank: Shogun", false);	
		Cook = new Achievement(422454, "Cook", false);	
		Chef = new Achievement(422464, "Chef", false);		
		Artist = new Achievement(422484, "Artist", false);
		JuliaChild = new Achievement(422494, "Julia Child", false);
		VeggiePest = new Achievement(422504, "Veggie Pest", false);
		VeggieThug = new Achievement(422514, "Veggie Thug", false);
		VeggieTerror = new Achievement(422524, "Veggie Terror", true);		
		Veggicide = new Achievement(422534, "Veggicide",	true);	
		FeelingMellow = new Achievement(422544, "Feeling Mellow", false);
		FeelingRelaxed = new Achievement(422554, "Feeling Relaxed", false);
		FeelingAtPeace = new Achievement(422564, "Feeling at Peace",	true);
		FeelingHarmonious = new Achievement(422574, "Feeling Harmonious", true);
		QuickAsAFox = new Achievement(422584, "Quick as a Fox", false);
		QuickAsACobra = new Achievement(422594, "Quick as a Cobra", false);	
		QuickAsSound = new Achievement(422604, "Quick as Sound",	true);
		QuickAsLight = new Achievement(422614, "Quick as Light",	true);
		XMan = new Achievement(422624, "X-Man", false);
		FingersOFury = new Achievement(422634, "Fingers-O-Fury",	true);
		WOW = new Achievement(422644, "WOW!!", true);
		Diligence = new Achievement(422654, "Diligence", false);
		Concentration = new Achievement(422664, "Concentration",	true);
		Insanity = new Achievement(422674, "Insanity",	true);
		Precision = new Achievement(422694, "Precision", true);
		TwentyTwentyVision = new Achievement(422704, "20/20 Vision",	true);
		GettingAllTearyEyed = new Achievement(422714, "Getting all Teary-Eyed",	true);
		AWholeLottaGreen = new Achievement(422724, "A Whole Lotta Green", false);
		AtOneWithThePea = new Achievement(422734, "At One with the Pea",	true);		
		YouWantMeToDoWhat = new Achievement(422744, "You want me to do what?!?",	true);	
		MatchMaster = new Achievement(521234, "Match Master",	false);	
		SortMaster = new Achievement(521244, "Sort Master",	false);
		KeepingYourCool = new Achievement(521254, "Keeping Your Cool", false);
		SecretsOut = new Achievement(521264, "Secret's Out",	false);
		FryCook = new Achievement(521274, "Fry Cook",	false);
		ImAPepperYoureAPepper = new Achievement(521284, "I'm a Pepper, You're a Pepper",	false);
		McSamurai = new Achievement(521294, "McSamurai",	false);

		
		// Subscribes the static handler, so Game's submission event reaches every registered
		// achievement.
		Game.OnSubmitGameCenterInformation += OnSubmitGameCenterInformation;
	}

	public bool Unlocked
	{
		get {return unlocked;}
	}

	
	public static void SendLegacyDataToGameCenter()
	{		
		for(int i = 0; i < allAchievements.Count; i++)
		{
			Achievement a = allAchievements[i];
			// Only entries with a PlayerPrefs int of 1 under their Title and a progress of exactly
			// 1 are sent.
			if(PlayerPrefs.GetInt(a.Title, 0) == 1 && a.progress == 1.0f)
				Game.UnlockAchievement( (int)a.ID);			
		}
	}
	
	public static void OnSubmitGameCenterInformation(bool submitAll)
	{
		// With submitAll, every completed entry is resent whether it is dirty or not; otherwise
		// only dirty entries are considered. Either way, each visited entry has its dirty flag
		// cleared, including incomplete ones.
		if (submitAll)
		{
			foreach (Achievement a in allAchievements)
			{
				if (a.progress == 1.0f)
				{
					Game.UnlockAchievement((int)a.ID);
				}
				a.dirty = false;
				
			}
		}
		else
		{
			foreach (Achievement a in allAchievements)
			{
				if (!a.dirty)
					continue;
				if (a.progress == 1.0f)
				{
					Game.UnlockAchievement((int)a.ID);
				}
				a.dirty = false;
				
			}
		}
		
	}
	public bool SetProgress(float p)
	{
		return SetProgress(p, true);
	}	
	
	public bool SetProgress(float p, bool showNotification)
	{		
		// Only the upper end is clamped, so 1.5 becomes exactly 1 and the equality tests below
		// match; negative values pass through unchanged.
		p = Mathf.Min(1.0f, p);
		// A changed value marks the entry dirty and returns true. Reaching 1 also shows a
		// notification if asked, calls Game.UnlockAchievement and sets unlocked.
		if (progress != p)
		{
			if (p == 1.0f)
			{
				if(showNotification)
					Game.Instance.Interface.PushNotification(InterfaceLine.Deliminator.Notification, "Achievement Unlocked\n" + Title);
				Game.UnlockAchievement((int)ID);
				unlocked = true;
				
			}
			progress = p;
			dirty = true;
			return true;
		}
		else if(p == 1.0f && AllowMultipleUnlocks )
		{
			// Setting 1 again on a multi-unlock entry shows the notification again, but it neither
			// calls UnlockAchievement nor marks the entry dirty.
			if(showNotification)
				Game.Instance.Interface.PushNotification(InterfaceLine.Deliminator.Notification, "- Achievement -\n" + Title);
			return true;
		}
		// Repeating the same value on a single-unlock entry, or repeating any value below 1,
		// changes nothing.
		return false;
	}
	
	/// <summary>
	/// Linear search by ID; the first match handles the update, and an unknown ID returns false.
	/// </summary>
	public static bool SetProgress(int id, float p)
	{
		foreach (Achievement a in allAchievements)
		{
			if (a.ID == id)
			{
				return a.SetProgress(p);
			}
		}
		return false;
	}
	public static void LoadPlayerData()
	{
		string gameCenterID = Game.GameCenterID;
		foreach (Achievement a in allAchievements)
		{
			// The key is the Game Center ID and the achievement ID joined by an underscore, so ID
			// 422404 gives the Game Center ID followed by _422404.
			a.dataKey = string.Format("{0}_{1}",gameCenterID, a.ID);
			// Loading passes showNotification false, so a saved value of 1 still unlocks the entry
			// and marks it dirty without a popup. A saved 0 matches the initial 0 and changes
			// nothing.
			a.SetProgress(PlayerPrefs.GetFloat(a.dataKey, 0.0f), false );
		}
	}
	
	public static void SavePlayerData()
	{
		foreach (Achievement a in allAchievements)
		{
			// Writes the raw progress under the key that LoadPlayerData built.
			PlayerPrefs.SetFloat(a.dataKey, a.progress);
		}
	}
}
