using System;
using UnityEngine;

/// <summary>
/// Launch and physics values of the veggie world, in world units (one a pixel, y up, origin at the
/// screen centre); the scene sets them.
/// </summary>
[Serializable]
public class GameSettings
{
	/// <summary>
	/// Objects falling below this line, off screen, are retired.
	/// </summary>
	public float BottomSpawnPositionY = -400f;
	public float LaunchPositionY = -450f;
	public float MinLaunchSpeed = 650f;
	public float MaxLaunchSpeed = 800f;
	public float SpawnRangeX = 300f;
	public float MaxSideSpeed = 100f;
	public float Gravity = -600f;
	public float SpawnInterval = 1.0f;
	public float HazardChance = 0.15f;
	public int WildPepperTypeID;
}
