/*
 * Builds Colors from byte channels by dividing each by 255, so 128 gives about 0.502; alpha
 * defaults to 255.
 */
using UnityEngine;

public static class ColorHelper
{
    public static Color TransparentWhite = new Color(255.0F / 255, 255.0F / 255, 255.0F / 255, 0.0F / 255);
    
	public static Color FromBytes(byte r, byte g, byte b)
	{
		return FromBytes(r, g, b, 255);
	}
	
	public static Color FromBytes(byte r, byte g, byte b, byte a)
	{
		return new Color((float)r / 255, (float)g / 255, (float)b / 255, (float)a / 255);
	}
}
