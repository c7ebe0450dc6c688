// Stand-in for the Android leaderboards and achievements plug-in (Game.openFeint): one local player signs in on a later frame; calls are printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardService
{
	private const string LocalPlayerId = "player-1";

	public event Action<string> userLoggedInEvent;

	private bool loggingIn;
	private readonly HashSet<int> unlocked = new HashSet<int>();

	public string playerId { get; private set; } = string.Empty;

	public bool isUserLoggedIn()
	{
		return playerId.Length > 0;
	}

	public void login()
	{
		if (playerId.Length > 0 || loggingIn)
		{
			Debug.Log("[leaderboards] login (already " + (loggingIn ? "signing in" : "signed in as " + playerId) + ")");
			return;
		}
		Debug.Log("[leaderboards] login");
		loggingIn = true;
		PluginCallbacks.After(typeof(LeaderboardService), 0f, () =>
		{
			loggingIn = false;
			playerId = LocalPlayerId;
			Debug.Log("[leaderboards] signed in as " + playerId);
			if (userLoggedInEvent != null)
				userLoggedInEvent(playerId);
		});
	}

	public void unlockAchievement(int id)
	{
		if (Refused("unlockAchievement " + id)) return;
		Debug.Log("[leaderboards] unlockAchievement " + id + " for " + playerId + (unlocked.Add(id) ? "" : " (already unlocked)"));
	}

	public void submitScore(string leaderboardId, long score)
	{
		if (Refused("submitScore " + leaderboardId + " " + score)) return;
		Debug.Log("[leaderboards] submitScore " + score + " to leaderboard " + leaderboardId + " for " + playerId);
	}

	public void launchDashboard()
	{
		if (Refused("launchDashboard")) return;
		Debug.Log("[leaderboards] launchDashboard for " + playerId);
	}

	public void launchAchievements()
	{
		if (Refused("launchAchievements")) return;
		Debug.Log("[leaderboards] launchAchievements for " + playerId + " (" + unlocked.Count + " unlocked)");
	}

	public void launchLeaderboard(string leaderboardId)
	{
		if (Refused("launchLeaderboard " + leaderboardId)) return;
		Debug.Log("[leaderboards] launchLeaderboard " + leaderboardId + " for " + playerId);
	}

	private bool Refused(string call)
	{
		if (playerId.Length > 0) return false;
		Debug.Log("[leaderboards] " + call + " refused: nobody signed in");
		return true;
	}
}
