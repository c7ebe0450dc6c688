/*
 * Declares two tween easing scopes, Global and Individual, numbered from one.
 */
using UnityEngine;

public enum SpriteTweenEasing
{
	Global = 1,
	Individual = 2
}
