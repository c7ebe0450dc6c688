/*
 * Easing curves that map normalized time to a value moving from start toward start plus change,
 * chosen by Mode through Ease or called directly. Each curve takes b as the start, c as the change
 * and t from 0 to 1. Except for the Expo curves, each one returns exactly b at t=0 and b+c at t=1.
 */
using UnityEngine;

public static partial class Easing
{
	public enum Mode {
		None,
		EaseInOutQuad,
		EaseInQuad,
		EaseOutQuad,		
		EaseInOutCubic,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutQuart,
		EaseInQuart,
		EaseOutQuart,
		EaseInOutExpo,
		EaseInExpo,
		EaseOutExpo,
		EaseInOutBounce,
		EaseInBounce,
		EaseOutBounce,
		EaseInBack,
		EaseOutBack,
		EaseOutElastic
	}
	
	/// <summary>
	/// Values outside the listed members, such as an int cast to Mode, fall through to EaseOutQuad.
	/// </summary>
	public static float Ease(Mode easingMode, float start, float change, float time) {
		switch (easingMode) {
		case Mode.None:
			// None is a straight line: start 10, change 20 and time 0.25 give 15.
			return start+change*time;
		case Mode.EaseInOutQuad:
			return EaseInOutQuad(start, change, time);
		case Mode.EaseInQuad:
			return EaseInQuad(start, change, time);
		case Mode.EaseOutQuad:
			return EaseOutQuad(start, change, time);
		case Mode.EaseInOutCubic:
			return EaseInOutCubic(start, change, time);
		case Mode.EaseInCubic:
			return EaseInCubic(start, change, time);
		case Mode.EaseOutCubic:
			return EaseOutCubic(start, change, time);
		case Mode.EaseInOutQuart:
			return EaseInOutQuart(start, change, time);
		case Mode.EaseInQuart:
			return EaseInQuart(start, change, time);
		case Mode.EaseOutQuart:
			return EaseOutQuart(start, change, time);
		case Mode.EaseInOutExpo:
			return EaseInOutExpo(start, change, time);
		case Mode.EaseInExpo:
			return EaseInExpo(start, change, time);
		case Mode.EaseOutExpo:
			return EaseOutExpo(start, change, time);
		case Mode.EaseInOutBounce:
			return EaseInOutBounce(start, change, time);
		case Mode.EaseInBounce:
			return EaseInBounce(start, change, time);
		case Mode.EaseOutBounce:
			return EaseOutBounce(start, change, time);
		case Mode.EaseInBack:
			return EaseInBack(start, change, time);
		case Mode.EaseOutBack:
			return EaseOutBack(start, change, time);
		case Mode.EaseOutElastic:
			return EaseOutElastic(start, change, time);
		}
		return EaseOutQuad(start, change, time);
	}
	
	public static float EaseInOutQuad(float b,float c,float t) {
        // Time is doubled so that each half of the curve runs over 0 to 1; at t=0.5 the second
        // branch gives exactly b + c/2.
        t/= 0.5f;
        if(t < 1) return c/2*t*t + b;
        t--;
        return -c/2 * (t*(t-2) - 1) + b;
    }
	public static float EaseInQuad(float b,float c,float t) {
         return c*t*t + b;
    }
	public static float EaseOutQuad(float b,float c,float t) {
        return -c *t*(t-2) + b;
    }
	public static float EaseInOutCubic (float b, float c, float t) {
	    t/=0.5f;
	    if(t < 1) return c/2*t*t*t + b;
	    // Shifting by 2 puts the second half on -1 to 0, where t³+2 climbs from 1 to 2, that is
	    // from c/2 to c.
	    t-=2;
	    return c/2*(t*t*t + 2) + b;
	}
	public static float EaseInCubic (float b, float c, float t) {
	    return c*t*t*t + b;
	}
	public static float EaseOutCubic (float b, float c, float t) {
	    t--;	    
	    return c*(t*t*t + 1) + b;
	}
	public static float EaseInQuart (float b, float c, float t) {
	    return c*t*t*t*t + b;
	}
	public static float EaseOutQuart (float b, float c, float t) {
	    t--;
	    return -c * (t*t*t*t - 1) + b;
	}
	public static float EaseInOutQuart (float b, float c, float t) {
	    t/=0.5f;
	    if(t < 1) return c/2*t*t*t*t + b;
	    t-=2;
	    return -c/2 * (t*t*t*t - 2) + b;
	}

    public static float EaseInExpo(float b, float c, float t)
    {
        return c * Mathf.Pow(2, 10*(t - 1)) + b;
	}
	public static float EaseOutExpo (float b, float c, float t) {
        return c * (-Mathf.Pow(2, -10 * t) + 1) + b;
	}
	public static float EaseInOutExpo(float b, float c, float t)
    {
        t /= 0.5f;
        if (t < 1) return c / 2 * Mathf.Pow(2, 10 * (t - 1)) + b;
        t--;
        return c / 2 * (-Mathf.Pow(2, -10 * t) + 2) + b;
	}
	public static float EaseInOutBounce (float b, float c, float t) {
		// Each half runs a full bounce over doubled time at half size; the second half is lifted
		// by c/2 so that it continues from where the first half ends.
		if (t < 0.5f) return EaseInBounce(0, c, t * 2) * 0.5f + b;
		return EaseOutBounce(0, c, t * 2 - 1) * 0.5f + c * 0.5f + b;
	}
	public static float EaseInBounce (float b, float c, float t) {
        // Mirrors EaseOutBounce in both time and value, so the bounces come first and the curve
        // ends on b+c.
        return c - EaseOutBounce(0, c,1-t) + b;
	}
	
	public static float EaseOutBounce (float b, float c, float t) {
		// Four parabola arcs split at 1, 2 and 2.5 out of 2.75; the later arcs dip only to 0.75,
		// 0.9375 and 0.984375 of c, so each rebound is smaller until the curve reaches c at t=1.
		if (t < (1/2.75f)){return c*(7.5625f*t*t) + b;}
		else if (t < (2/2.75f)) {return c*(7.5625f*(t-=(1.5f/2.75f))*t + .75f) + b;}
		else if (t < (2.5/2.75)) {return c*(7.5625f*(t-=(2.25f/2.75f))*t + .9375f) + b;}
		else {return c*(7.5625f*(t-=(2.625f/2.75f))*t + .984375f) + b;}
	}
	
    public static float EaseInBack(float b, float c, float t)
    {
        return EaseInBack(b, c, t, 1.70158f);
    }
	
	/// <summary>
	/// s sets how far the curve first moves below b before it rises; with s=0 it reduces to
	/// EaseInCubic.
	/// </summary>
	public static float EaseInBack (float b, float c, float t, float s) {
        return c * t * t * ((s + 1) * t - s) + b;
	}
	
	public static float EaseOutBack(float b, float c, float t)
    {
        return EaseOutBack(b, c, t, 1.70158f);
    }

	public static float EaseOutBack (float b, float c, float t, float s) {
        // t is shifted to -1..0 inside the expression, so values pass above b+c before settling
        // there; with s=0 it reduces to EaseOutCubic.
        return c * ((t = t - 1) * t * ((s + 1) * t + s) + 1) + b;
	}
		
	public static float EaseOutElastic (float start, float change, float time) {
        // A fixed quintic whose coefficients sum to 1 (33-106+126-67+15), so time 1 lands exactly
        // on start+change.
        return start + change * (33 * time * time * time * time * time - 106 * time * time * time * time + 126 * time * time * time - 67 * time * time + 15 * time);
    }
}
