// Stand-in for the plug-ins' native side: a hidden object, kept across level loads, that delivers their answers on later frames.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal sealed class PluginCallbacks : MonoBehaviour
{
	private static PluginCallbacks runner;
	private static readonly Dictionary<Type, int> epochs = new Dictionary<Type, int>();

	// Runs the plug-in's answer after the given seconds (0: on the next frame), unless the
	// plug-in's answers are cancelled before then.
	public static void After(Type plugin, float seconds, Action answer)
	{
		if (runner == null)
		{
			GameObject go = new GameObject("PluginCallbacks");
			go.hideFlags = HideFlags.HideInHierarchy;
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<PluginCallbacks>();
		}
		runner.StartCoroutine(Run(plugin, Epoch(plugin), seconds, answer));
	}

	// Drops every answer of the plug-in still waiting.
	public static void Cancel(Type plugin)
	{
		epochs[plugin] = Epoch(plugin) + 1;
	}

	private static int Epoch(Type plugin)
	{
		int epoch;
		epochs.TryGetValue(plugin, out epoch);
		return epoch;
	}

	private static IEnumerator Run(Type plugin, int epoch, float seconds, Action answer)
	{
		if (seconds > 0f)
			yield return new WaitForSeconds(seconds);
		else
			yield return null;
		if (epoch == Epoch(plugin))
			answer();
	}

	private void OnDestroy()
	{
		if (runner == this)
			runner = null;
	}
}
