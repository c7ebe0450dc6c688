using UnityEngine;

public class SpriteTween
{
	#region variables

	private SpriteTweenType tweenType;
	private SpriteTweenEasing tweenEasing;
	private Easing.Mode easingMode;
	public bool IsActive;
	
	private Color colorCurrent = Color.white;
	private Vector2 v2Current = Vector2.zero;
	public UnityEngine.Vector4 ValueStart;
	public UnityEngine.Vector4 ValueEnd;
	
	public TweenFinishedEventDelegate FinishEvent;
	private ISprite target;
	public float Delay;
	private float lerpPerSecond;
	private float currentLerp;
	private Vector4 valueChange;

	public SpriteTweenReference Reference;

	private bool isCustomTween;
	private CustomTweenHandlerDelegate customTween;
	
	#endregion
	
	#region methods

	/// <summary>
	/// Remaining seconds, including any unspent delay. For example, Delay 0.2, currentLerp 0.5 and
	/// a duration of 2 give 0.2 + 0.5 * 2 = 1.2.
	/// </summary>
	public float TimeLeft
	{
		get { return Delay + (1f - currentLerp) / lerpPerSecond; }
	}
	

	/// <summary>
	/// Returns true while the tween is still running. It returns false only on a call made after
	/// currentLerp has already reached 1, so the final value is applied one call before the tween
	/// reports that it is done.
	/// </summary>
	public bool Update(float dt)
	{
		if (currentLerp < 1f)
		{
			// The delay is used up before any progress is made. A frame that crosses the end of
			// the delay carries only the leftover time forward. For example, Delay 0.05 and dt 0.1
			// give 0.05 of progress.
			if (Delay > 0f)
			{
				if (Delay > dt)
				{
					Delay -= dt;
					return true;
				}
				else
				{
					dt -= Delay;
					Delay = 0f;
				}
			}
			// update delta lerp for this point in time
			currentLerp = Mathf.Min(1f,currentLerp + dt * lerpPerSecond);

			// perform custom tweening (callback type)
			if (isCustomTween)
			{
				customTween(currentLerp);
			}
			// perform globally defined easing
			else if (tweenEasing == SpriteTweenEasing.Global)
			{
				// get the globally defined easing value
				float easingValue = Easing.Ease(easingMode,0f,1f,currentLerp);
				
				switch (tweenType)
				{
				case SpriteTweenType.Translate:

					// determine the current tweened state
					v2Current.x = ValueStart.x + valueChange.x * easingValue;
					v2Current.y = ValueStart.y + valueChange.y * easingValue;
					target.Position = v2Current;
					break;
				case SpriteTweenType.Scale:

					// determine the current tweened state
					v2Current.x = ValueStart.x + valueChange.x * easingValue;
					v2Current.y = ValueStart.y + valueChange.y * easingValue;
					target.Scale = v2Current;
					break;
				case SpriteTweenType.Rotate:
					
					// determine the current tweened state
					v2Current.x = ValueStart.x + valueChange.x * easingValue;
					// Rotation is a single scalar, so only the x components are used.
					target.Rotation = v2Current.x;
					break;
				case SpriteTweenType.ColorChange:

					// determine the current tweened state
					colorCurrent.r = ValueStart.x + valueChange.x * easingValue;
					colorCurrent.g = ValueStart.y + valueChange.y * easingValue;
					colorCurrent.b = ValueStart.z + valueChange.z * easingValue;
					colorCurrent.a = ValueStart.w + valueChange.w * easingValue;
					target.Color = colorCurrent;
					break;
				case SpriteTweenType.Origin:
					
					// determine the current tweened state
					v2Current.x = ValueStart.x + valueChange.x * easingValue;
					v2Current.y = ValueStart.y + valueChange.y * easingValue;
					target.Origin = v2Current;
					break;
				default:
					throw new System.NotImplementedException();
				}
			}
			else
			{
				switch (tweenType)
				{
				case SpriteTweenType.Translate:

					// determine the current tweened state
					v2Current.x = Easing.Ease(easingMode,ValueStart.x,valueChange.x,currentLerp);
					v2Current.y = Easing.Ease(easingMode,ValueStart.y,valueChange.y,currentLerp);
					target.Position = v2Current;
					break;
				case SpriteTweenType.Scale:
					
					// determine the current tweened state
					v2Current.x = Easing.Ease(easingMode,ValueStart.x,valueChange.x,currentLerp);
					v2Current.y = Easing.Ease(easingMode,ValueStart.y,valueChange.y,currentLerp);
					target.Scale = v2Current;
					break;
				case SpriteTweenType.Rotate:
					
					// determine the current tweened state
					v2Current.x = Easing.Ease(easingMode,ValueStart.x,valueChange.x,currentLerp);
					target.Rotation = v2Current.x;
					break;
				case SpriteTweenType.ColorChange:
					
					// determine the current tweened state
					colorCurrent.r = Easing.Ease(easingMode,ValueStart.x,valueChange.x,currentLerp);
					colorCurrent.g = Easing.Ease(easingMode,ValueStart.y,valueChange.y,currentLerp);
					colorCurrent.b = Easing.Ease(easingMode,ValueStart.z,valueChange.z,currentLerp);
					colorCurrent.a = Easing.Ease(easingMode,ValueStart.w,valueChange.w,currentLerp);
					target.Color = colorCurrent;
					break;
				case SpriteTweenType.Origin:
					
					// determine the current tweened state
					v2Current.x = Easing.Ease(easingMode,ValueStart.x,valueChange.x,currentLerp);
					v2Current.y = Easing.Ease(easingMode,ValueStart.y,valueChange.y,currentLerp);
					target.Origin = v2Current;
					break;
				default:
					throw new System.NotImplementedException();
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Reinitialises a pooled tween. ValueStart and ValueEnd must already hold the new values,
	/// because valueChange is derived from them here.
	/// </summary>
	public void Reset(float delay,float d,Easing.Mode em,SpriteTweenEasing te,SpriteTweenType t,ISprite s,TweenFinishedEventDelegate fEvent,SpriteTweenReference sRef,CustomTweenHandlerDelegate cTween)
	{
		target = s;
		tweenType = t;
		tweenEasing = te;
		easingMode = em;
		// Progress rate per second of tween time. For example, d = 0.5 gives 2, so a frame with dt
		// = 0.1 adds 0.2 to currentLerp.
		lerpPerSecond = 1f / d;
		currentLerp = 0f;
		// The change is stored once so that each frame only adds start + change * ease. For
		// example, start 2 and end 10 give a change of 8.
		valueChange = ValueEnd - ValueStart;
		FinishEvent = fEvent;
		Delay = delay;
		Reference = sRef;

		// Mirrors the start values into the cached working structs. Fields a tween type does not
		// use keep whatever an earlier use of this pooled object left there.
		switch (t)
		{
		case SpriteTweenType.Translate:
		case SpriteTweenType.Scale:
		case SpriteTweenType.Origin:
			v2Current.x = ValueStart.x;
			v2Current.y = ValueStart.y;
			break;
		case SpriteTweenType.ColorChange:
			colorCurrent.r = ValueStart.x;
			colorCurrent.g = ValueStart.y;
			colorCurrent.b = ValueStart.z;
			colorCurrent.a = ValueStart.w;
			break;
		case SpriteTweenType.Rotate:
			v2Current.x = ValueStart.x;
			break;
		}

		customTween = cTween;
		// A custom tween drives only its callback and never touches target, so target may be null
		// for it.
		isCustomTween = customTween != null;
	}
	
	#endregion
}

// this is used so that 
// 1. if a tweenRef is wiped, the tweenRef can still dereference
// 2. if a tween is retired, it can update this reference.
// tweencount is for tweens that have been started, but not played yet.
public sealed class SpriteTweenReference
{
	private struct TweenRecord
	{
		public SpriteTweener Tweener;
		public SpriteTween Tween;
	}
	
	private const int MIN_LIST_SIZE = 5;
	
	private int tweenCount;
	private int maxTweenIndex;
	private TweenRecord[] tweenList;
	
	public SpriteTweenReference()
	{
		tweenCount = 0;
		tweenList = new TweenRecord[MIN_LIST_SIZE];
		maxTweenIndex = tweenList.Length - 1;
	}
	
	public bool IsActive
	{
		get { return tweenCount > 0; }
	}
	
	private void ExpandBuffer()
	{
		TweenRecord[] oldList = tweenList;
		// The buffer grows by MIN_LIST_SIZE each time, for example 5, then 10, then 15. Existing
		// records keep their positions.
		tweenList = new TweenRecord[tweenList.Length + MIN_LIST_SIZE];
		oldList.CopyTo(tweenList,0);
		maxTweenIndex = tweenList.Length - 1;
	}
	
	public void Bind(SpriteTweener sTweener, SpriteTween sTween)
	{
		if (tweenCount == tweenList.Length)
		{
			ExpandBuffer();
		}
		
		tweenList[tweenCount].Tweener = sTweener;
		tweenList[tweenCount].Tween = sTween;
		tweenCount++;
	}
	
	/// <summary>
	/// Removes only the first record that matches and shifts the later records down by one. If
	/// sTween is not present, the count stays unchanged.
	/// </summary>
	public void Unbind(SpriteTween sTween)
	{
		bool foundTween = false;
		for (int t=0; t<tweenCount; t++)
		{	
			// for the first part where no match has yet been found, this if statement will update the bool
			// for all future iterations, it will ALWAYS be true
			if (foundTween == false && tweenList[t].Tween == sTween)
			{
				foundTween = true;
			}
			
			// slide the following tweeners and tweens back by one to fill in the gap created by the removal of this tween
			if (foundTween)
			{
				// as long as this isn't the last element in the list, slide the last badck by 1
				if (t < maxTweenIndex)
				{
					tweenList[t] = tweenList[t+1];
				}
				// since this is the last element in the list, nullify it so that there are no repeats
				else
				{
					tweenList[t].Tween = null;
					tweenList[t].Tweener = null;
				}
			}
		}
		
		if (foundTween)
		{
			tweenCount--;
		}
	}
	
	/// <summary>
	/// Returns false when the group holds no tweens. Stopped tweens are retired without their
	/// finish callbacks being run.
	/// </summary>
	public bool Stop()
	{
		if (tweenCount > 0)
		{
			for (int t=0; t<tweenCount; t++)
			{
				// retire the tween, which also updates the tweener's bookkeeping,
				// but BYPASSES the null/unset check in the tweener object
				tweenList[t].Tweener.Retire(tweenList[t].Tween);
			}
			
			// reset the tween count to 0 since all of the tweens have been retired, none remain active
			tweenCount = 0;
			return true;
		}
		return false;
	}
}
