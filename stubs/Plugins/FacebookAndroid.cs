// Stand-in for the Android sharing plug-in: sign-in succeeds on a later frame and posted messages are printed whole.
using System;
using UnityEngine;

public static class FacebookAndroidManager
{
	public static event Action authDidSucceedEvent;
	public static event Action<string> authDidFailEvent;

	internal static void RaiseSucceeded() { if (authDidSucceedEvent != null) authDidSucceedEvent(); }
}

public static class FacebookAndroid
{
	private static bool signedIn;

	public static bool isSessionValid()
	{
		Debug.Log("[sharing] isSessionValid -> " + signedIn);
		return signedIn;
	}

	public static void showLoginDialog()
	{
		Debug.Log("[sharing] showLoginDialog");
		// Sign-in succeeds on the next frame with no dialog, whereas the real plug-in waits for
		// the user to log in.
		PluginCallbacks.After(typeof(FacebookAndroid), 0f, () =>
		{
			signedIn = true;
			Debug.Log("[sharing] signed in");
			FacebookAndroidManager.RaiseSucceeded();
		});
	}

	public static void showPostMessageDialogWithOptions(string message, string link, string linkName, string pictureUrl, string caption)
	{
		if (!signedIn)
		{
			Debug.Log("[sharing] showPostMessageDialogWithOptions refused: not signed in");
			return;
		}
		Debug.Log(string.Format("[sharing] post message=\"{0}\" link=\"{1}\" linkName=\"{2}\" picture=\"{3}\" caption=\"{4}\"",
			message, link, linkName, pictureUrl, caption));
	}

	public static void TestReset()
	{
		Debug.Log("[sharing] TestReset");
		PluginCallbacks.Cancel(typeof(FacebookAndroid));
		signedIn = false;
	}
}
