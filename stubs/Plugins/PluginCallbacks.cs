// Stand-in for the plug-ins' native side: a hidden object, kept across level loads, that delivers their answers on later frames.
using System;
using System.Collections;
using UnityEngine;

internal sealed class PluginCallbacks : MonoBehaviour
{
	private static PluginCallbacks runner;

	// Runs the answer after the given seconds (0: on the next frame).
	public static void After(float seconds, Action answer)
	{
		if (runner == null)
		{
			GameObject go = new GameObject("PluginCallbacks");
			go.hideFlags = HideFlags.HideInHierarchy;
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<PluginCallbacks>();
		}
		runner.StartCoroutine(Run(seconds, answer));
	}

	private static IEnumerator Run(float seconds, Action answer)
	{
		if (seconds > 0f)
			yield return new WaitForSeconds(seconds);
		else
			yield return null;
		answer();
	}

	private void OnDestroy()
	{
		if (runner == this)
			runner = null;
	}
}
