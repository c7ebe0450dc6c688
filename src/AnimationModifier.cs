/*
 * Declares three animation playback modifiers: Forward, Reverse and ForwardFreezeLast.
 */
using UnityEngine;

public enum AnimationModifier
{
	Forward,
	Reverse,
	ForwardFreezeLast
}
