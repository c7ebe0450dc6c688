/*
 * Declares tween kinds numbered 1 to 5, with Custom set to 10.
 */
using UnityEngine;

public enum SpriteTweenType
{	
	Translate = 1,
	Scale = 2,
	ColorChange = 3,
	Rotate = 4,
	Origin = 5,
	Custom = 10
}
