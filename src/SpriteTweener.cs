/*
 * Keeps a fixed pool of SpriteTween objects, all created in the constructor, and hands them out
 * from a queue of free ones. Every Color, Scale, Origin, Translate and Custom overload funnels
 * into one full overload that takes a free tween, sets the sprite to the start value, fills
 * ValueStart and ValueEnd, calls Reset, then binds the tween to an optional SpriteTweenReference.
 * Pump advances each active tween by the elapsed time, retires those whose Update returns false
 * and then runs their finish callback. Retire puts a tween back in the queue and unbinds it from
 * its reference, and Finish first jumps a tween to its end state. When the pool is empty, the
 * sprite is set straight to the end value and no finish callback runs.
 */
using UnityEngine;
using System.Collections;

public class SpriteTweener
{
	/// <summary>
	/// Fixed pool size that never grows, so starting more overlapping tweens than this drops every
	/// starter into its fallback branch.
	/// </summary>
	private int maxTweenCount;
	/// <summary>
	/// Holds every pooled tween, active or not, so Pump can scan by index; freeTweens holds only
	/// those available to start.
	/// </summary>
	private SpriteTween[] tweens;
	private Queue freeTweens;
	private int activeTweenCount;
	
	public SpriteTweener(int maxTweens)
	{
		Debug.Log(maxTweens);
		maxTweenCount = maxTweens;
		tweens = new SpriteTween[maxTweenCount];
		freeTweens = new Queue(maxTweenCount);
		for (int i=0; i<maxTweenCount; i++)
		{
			tweens[i] = new SpriteTween();
			freeTweens.Enqueue(tweens[i]);
		}
	}
	
	public int ActiveTweenCount
	{
		get { return activeTweenCount; }
	}
	
	public int FreeTweenCount
	{
		get { return freeTweens.Count; }
	}
	
	/// <summary>
	/// Returns false with a null tween when the queue is empty; otherwise marks the dequeued tween
	/// active and counts it, which is what makes Pump and Retire treat it as live.
	/// </summary>
	private bool GetFreeTween(out SpriteTween tween)
	{
		tween = null;
		
		if (freeTweens.Count == 0)
		{
			return false;
		}
				
		tween = (SpriteTween)freeTweens.Dequeue();
		tween.IsActive = true;            
		activeTweenCount++;
		return true;
	}
	
	/// <summary>
	/// Advances the tween by its TimeLeft so this Update brings currentLerp to 1 and the target
	/// shows its end state; for a 2 s tween at lerp 0.75 with 0.1 s delay left, TimeLeft is 0.1 +
	/// 0.25 / 0.5 = 0.6 s. The callback then runs once and is cleared before Retire.
	/// </summary>
	internal void Finish(SpriteTween t)
	{
		t.Update(t.TimeLeft);   
		if (t.FinishEvent != null)
		{
			t.FinishEvent();
			t.FinishEvent = null;
		}
		Retire(t);
	}

    /// <summary>
    /// The IsActive check turns a second retire into a no-op, so a tween is never enqueued twice.
    /// Unbinding keeps the reference's count in step with live tweens, and clearing Reference stops
    /// the reused tween from staying tied to it.
    /// </summary>
    internal void Retire(SpriteTween t)
    {
		if (t.IsActive)
		{
            t.IsActive = false;
			
			if (t.Reference != null)
			{
				t.Reference.Unbind(t);
				t.Reference = null;
			}

			freeTweens.Enqueue(t);
			activeTweenCount--;
		}
    }
    
	/// <summary>
	/// Overloads without a start color read the sprite's current color, so the tween begins from
	/// where the sprite already is; they all pass a zero delay.
	/// </summary>
	public void Color(ISprite sprite,Color end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Color(sprite,sprite.Color,end,0f,duration,ease,finishDelegate,null);
	}
	
	public void Color(ISprite sprite,Color end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		Color(sprite,sprite.Color,end,0f,duration,ease,finishDelegate,sRef);
	}
		
	public void Color(ISprite sprite,Color start,Color end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Color(sprite,start,end,0f,duration,ease,finishDelegate,null);
	}

	public void Color(ISprite sprite,Color start,Color end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		Color(sprite,start,end,0f,duration,ease,finishDelegate,sRef);
	}
	
	/// <summary>
	/// Setting the sprite to start first means it sits at the start value through any delay. Colors
	/// go into ValueStart and ValueEnd as r, g, b, a in x, y, z, w, the layout Update reads for
	/// ColorChange, and both must be written before Reset, which computes valueChange from them.
	/// </summary>
	public void Color(ISprite sprite,Color start,Color end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		SpriteTween tween;
		
		if (GetFreeTween(out tween))
		{
			sprite.Color = start;
			tween.ValueStart.x = start.r;
			tween.ValueStart.y = start.g;
			tween.ValueStart.z = start.b;
			tween.ValueStart.w = start.a;
			tween.ValueEnd.x = end.r;
			tween.ValueEnd.y = end.g;
			tween.ValueEnd.z = end.b;
			tween.ValueEnd.w = end.a;
			tween.Reset(delay,duration,ease,SpriteTweenEasing.Global,SpriteTweenType.ColorChange,sprite,finishDelegate,sRef,null);
			// Reset has already stored sRef on the tween, so Retire can later unbind from this
			// same reference.
			if (sRef != null)
			{
				sRef.Bind(this,tween);
			}
		}
		else
		{
			// With no free tween the sprite jumps to the end color, but finishDelegate is not
			// called.
			Debug.LogError("Could not begin animation... no free tweens.");
			sprite.Color = end;
		}
	}
	
	public void Scale(ISprite sprite,Vector2 start,Vector2 end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Scale(sprite,start,end,0f,duration,ease,finishDelegate,null);
	}
	
	public void Scale(ISprite sprite,Vector2 start,Vector2 end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		Scale(sprite,start,end,0f,duration,ease,finishDelegate,sRef);
	}
	
	public void Scale(ISprite sprite,Vector2 start,Vector2 end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		SpriteTween tween;
		
		if (GetFreeTween(out tween))
		{
			sprite.Scale = start;
			tween.ValueStart.x = start.x;
			tween.ValueStart.y = start.y;
			tween.ValueEnd.x = end.x;
			tween.ValueEnd.y = end.y;
			tween.Reset(delay,duration,ease,SpriteTweenEasing.Global,SpriteTweenType.Scale,sprite,finishDelegate,sRef,null);
			if (sRef != null)
			{
				sRef.Bind(this,tween);
			}
		}
		else
		{
			Debug.LogError("Could not begin animation... no free tweens.");
			sprite.Scale = end;
		}
	}
	
	public void Scale(ISprite sprite,float start,float end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Scale(sprite,start,end,0f,duration,ease,finishDelegate,null);
	}
	
	public void Scale(ISprite sprite,float start,float end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Scale(sprite,start,end,delay,duration,ease,finishDelegate,null);
	}
	
	public void Scale(ISprite sprite,float start,float end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		Scale(sprite,start,end,0f,duration,ease,finishDelegate,sRef);
	}
	
	/// <summary>
	/// Applies one factor to both axes: the sprite goes through SetScale, and x and y of start and
	/// end get the same value.
	/// </summary>
	public void Scale(ISprite sprite,float start,float end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		SpriteTween tween;
		
		if (GetFreeTween(out tween))
		{
			sprite.SetScale(start);
			tween.ValueStart.x = start;
			tween.ValueStart.y = start;
			tween.ValueEnd.x = end;
			tween.ValueEnd.y = end;
			tween.Reset(delay,duration,ease,SpriteTweenEasing.Global,SpriteTweenType.Scale,sprite,finishDelegate,sRef,null);
			if (sRef != null)
			{
				sRef.Bind(this,tween);
			}
		}
		else
		{
			Debug.LogError("Could not begin animation... no free tweens.");
			sprite.SetScale(end);
		}
	}

	public void Origin(ISprite sprite,Vector2 start,Vector2 end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Origin(sprite,start,end,delay,duration,ease,finishDelegate,null);
	}

	public void Origin(ISprite sprite,Vector2 start,Vector2 end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		SpriteTween tween;
		if (GetFreeTween(out tween))
		{
			sprite.Origin = start;
			tween.ValueStart.x = start.x;
			tween.ValueStart.y = start.y;
			tween.ValueEnd.x = end.x;
			tween.ValueEnd.y = end.y;
			tween.Reset(delay,duration,ease,SpriteTweenEasing.Global,SpriteTweenType.Origin,sprite,finishDelegate,sRef,null);
			if (sRef != null)
			{
				sRef.Bind(this,tween);
			}
		}
		else
		{
			Debug.LogError("Could not begin animation... no free tweens.");
			sprite.Origin = end;
		}
	}
	
	public void Translate(ISprite sprite,Vector2 end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Translate(sprite,sprite.Position,end,duration,ease,finishDelegate,null);
	}
	
	public void Translate(ISprite sprite,Vector2 end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		Translate(sprite,sprite.Position,end,duration,ease,finishDelegate,sRef);
	}
	
	public void Translate(ISprite sprite,Vector2 start,Vector2 end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Translate(sprite,start,end,0f,duration,ease,finishDelegate,null);
	}
	
	public void Translate(ISprite sprite,Vector2 start,Vector2 end,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		Translate(sprite,start,end,0f,duration,ease,finishDelegate,sRef);
	}
	
	public void Translate(ISprite sprite,Vector2 start,Vector2 end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate)
	{
		Translate(sprite,start,end,delay,duration,ease,finishDelegate,null);
	}
	
	public void Translate(ISprite sprite,Vector2 start,Vector2 end,float delay,float duration,Easing.Mode ease,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef)
	{
		SpriteTween tween;
		if (GetFreeTween(out tween))
		{
			sprite.Position = start;
			tween.ValueStart.x = start.x;
			tween.ValueStart.y = start.y;
			tween.ValueEnd.x = end.x;
			tween.ValueEnd.y = end.y;
			tween.Reset(delay,duration,ease,SpriteTweenEasing.Global,SpriteTweenType.Translate,sprite,finishDelegate,sRef,null);
			if (sRef != null)
			{
				sRef.Bind(this,tween);
			}
		}
		else
		{
			Debug.LogError("Could not begin animation... no free tweens.");
			sprite.Position = end;
		}
	}

	/// <summary>
	/// The handler is called with 0 at once, and Reset gets a null sprite; since the handler is
	/// non-null, Update passes it the lerp fraction from 0 to 1 instead of touching a sprite. With
	/// no free tween the handler is called with 1, so the caller still sees the final state.
	/// </summary>
	public void Custom(float delay,float duration,TweenFinishedEventDelegate finishDelegate,SpriteTweenReference sRef,CustomTweenHandlerDelegate customTween)
	{
		SpriteTween tween;
		
		if (GetFreeTween(out tween))
		{
			customTween(0f);
			tween.Reset(delay,duration,Easing.Mode.None,SpriteTweenEasing.Global,SpriteTweenType.Custom,null,finishDelegate,sRef,customTween);
			if (sRef != null)
			{
				sRef.Bind(this,tween);
			}
		}
		else
		{
			Debug.LogError("Could not begin animation... no free tweens.");
			customTween(1f);
		}
	}
	
	/// <summary>
	/// Scans the whole pool rather than only active tweens, so each call costs maxTweenCount
	/// checks. Update returns false only once currentLerp already reached 1 on an earlier call, so
	/// a tween finishes one Pump after it shows its end value.
	/// </summary>
	public void	Pump(float dt)
	{
		SpriteTween tween = null;
		for (int i=0; i<maxTweenCount; i++)
		{
			tween = tweens[i];
			if (tween.IsActive)
			{
				if (!tween.Update(dt))
				{
					// Retiring first puts the slot back in the free queue before the callback
					// runs, so the callback can start a new tween with it.
					Retire(tween);
					if (tween.FinishEvent != null)
					{
						// Cleared before the call, since the callback may reuse the freed slot
						// for a new tween with its own callback.
						TweenFinishedEventDelegate finished = tween.FinishEvent;
						tween.FinishEvent = null;
						finished();
					}
				}
			}
		}
	}
}
