/*
 * Keeps sound and music on/off flags, loading them from PlayerPrefs (default on) in the static
 * constructor, and saving them and setting the Audio2D volumes on each set.
 */
using UnityEngine;

public static class UserSettings
{
	static bool enableSound;
	static bool enableMusic;
	
	//Static constructor; should only be called once ever on startup
	static UserSettings()
	{
		// Goes through the setters, so loading also sets the Audio2D volumes.
		EnableSound = PlayerPrefs.GetInt("enableSound", 1) == 1;
		EnableMusic = PlayerPrefs.GetInt("enableMusic", 1) == 1;
	}
	
	public static bool EnableSound
	{
		set{enableSound = value;
			PlayerPrefs.SetInt("enableSound", enableSound? 1 : 0);
			
			Audio2D.SoundVolume     = enableSound?    1 : 0;
		}
		get{return enableSound;}
	}
	public static bool EnableMusic
	{
		set{enableMusic = value;
			PlayerPrefs.SetInt("enableMusic", enableMusic? 1 : 0);
			
			Audio2D.MusicVolume     = enableMusic?    1 : 0;
		}
		get{return enableMusic;}
	}
}
