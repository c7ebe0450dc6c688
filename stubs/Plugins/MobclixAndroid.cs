// Stand-in for the Android ads plug-in: full-screen ads that load and are dismissed on later frames, and banners that are only printed.
using System;
using UnityEngine;

public enum MobclixAndroidAd { Ad320x53 }

public static class MobclixAndroidManager
{
	public static event Action fullScreenAdDidLoadEvent;
	public static event Action<string> fullScreenAdDidFailEvent;
	public static event Action fullScreenAdDismissedEvent;

	internal static void RaiseLoaded() { if (fullScreenAdDidLoadEvent != null) fullScreenAdDidLoadEvent(); }
	internal static void RaiseFailed(string error) { if (fullScreenAdDidFailEvent != null) fullScreenAdDidFailEvent(error); }
	internal static void RaiseDismissed() { if (fullScreenAdDismissedEvent != null) fullScreenAdDismissedEvent(); }
}

public static class MobclixAndroid
{
	private const float LoadSeconds = 1f;
	private const float ShowSeconds = 2f;

	private static bool loading, loaded, showing;
	private static string banner;

	public static void requestFullScreenAd()
	{
		if (loaded || loading)
		{
			Debug.Log("[ads] requestFullScreenAd (already " + (loaded ? "loaded" : "loading") + ")");
			return;
		}
		Debug.Log("[ads] requestFullScreenAd");
		loading = true;
		PluginCallbacks.After(typeof(MobclixAndroid), LoadSeconds, () =>
		{
			loading = false;
			loaded = true;
			Debug.Log("[ads] full-screen ad loaded");
			MobclixAndroidManager.RaiseLoaded();
		});
	}

	public static bool isFullScreenAdReady()
	{
		Debug.Log("[ads] isFullScreenAdReady -> " + loaded);
		return loaded;
	}

	public static void displayFullScreenAd()
	{
		if (!loaded || showing)
		{
			string error = showing ? "an ad is already showing" : "no full-screen ad loaded";
			Debug.Log("[ads] displayFullScreenAd: " + error);
			PluginCallbacks.After(typeof(MobclixAndroid), 0f, () => MobclixAndroidManager.RaiseFailed(error));
			return;
		}
		Debug.Log("[ads] displayFullScreenAd");
		loaded = false;
		showing = true;
		// The ad closes itself after ShowSeconds, whereas a real full-screen ad stays until the
		// user dismisses it.
		PluginCallbacks.After(typeof(MobclixAndroid), ShowSeconds, () =>
		{
			showing = false;
			Debug.Log("[ads] full-screen ad dismissed");
			MobclixAndroidManager.RaiseDismissed();
		});
	}

	public static void createBanner(MobclixAndroidAd ad, float x, float y)
	{
		// The banner is only logged and remembered, whereas the real plug-in puts an ad view on
		// screen.
		Debug.Log(string.Format("[ads] createBanner {0} at ({1}, {2})", ad, x, y) + (banner != null ? " replacing " + banner : ""));
		banner = ad.ToString();
	}

	public static void destroyBanner()
	{
		Debug.Log("[ads] destroyBanner" + (banner == null ? " (no banner)" : " " + banner));
		banner = null;
	}

	public static float getScreenDensity()
	{
		// This is fixed at 1, whereas the real plug-in reports the device's screen density.
		Debug.Log("[ads] getScreenDensity -> 1");
		return 1f;
	}

	public static void TestReset()
	{
		Debug.Log("[ads] TestReset");
		PluginCallbacks.Cancel(typeof(MobclixAndroid));
		loading = loaded = showing = false;
		banner = null;
	}
}
