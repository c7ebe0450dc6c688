/*
 * Snapshots Screen.width and Screen.height once, when the class is first used; later resolution or
 * orientation changes are not picked up.
 */
using UnityEngine;

public static class ScreenHelper
{
	private const bool C_OVERRIDE_SCREEN_DIMENSIONS = false;

	private static Vector2 screenDimensions;

	public static Vector2 ScreenDimensions
	{
		get
		{
			return ScreenHelper.screenDimensions;
		}
	}

	static ScreenHelper()
	{
		ScreenHelper.screenDimensions = new Vector2(Screen.width, Screen.height);
	}
}
