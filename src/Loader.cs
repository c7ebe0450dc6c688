/*
 * Startup splash scene: locks the screen to landscape, following whichever landscape side the
 * device reports, requests a full-screen ad, draws an optional centred splash image, and after
 * InitialDelay seconds loads the "game" level.
 */
using System.Collections;
using UnityEngine;

public class Loader : MonoBehaviour
{
	public Texture2D SplashTexture;

	public float InitialDelay = 0.25f;

	private void Awake()
	{
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
		else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}
		iPhoneKeyboard.autorotateToPortraitUpsideDown = false;
		iPhoneKeyboard.autorotateToPortrait = false;
		iPhoneKeyboard.autorotateToLandscapeRight = true;
		iPhoneKeyboard.autorotateToLandscapeLeft = true;
		MobclixAndroid.requestFullScreenAd();
		base.StartCoroutine(this.LoadRoutine());
	}

	/// <summary>
	/// Portrait, face-up and unknown device orientations leave the screen as it is; only a switch
	/// between the two landscape sides rotates it.
	/// </summary>
	private void Update()
	{
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
		else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}
	}

	private IEnumerator LoadRoutine()
	{
		yield return new WaitForSeconds(this.InitialDelay);
		Application.LoadLevel("game");
		yield break;
	}

	private void OnGUI()
	{
		if (this.SplashTexture != null)
		{
			Vector2 screenCenter = ScreenHelper.ScreenDimensions * 0.5f;
			// Centres the texture at its native pixel size: a 256x128 texture on a 480x320 screen
			// lands at (112, 96).
			Rect position = new Rect(screenCenter.x - this.SplashTexture.width * 0.5f, screenCenter.y - this.SplashTexture.height * 0.5f, this.SplashTexture.width, this.SplashTexture.height);
			GUI.DrawTexture(position, this.SplashTexture);
		}
	}
}
