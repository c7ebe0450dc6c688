/*
 * Implements a scaling button that also holds an on/off state, shown through a two-frame
 * animation: frame 1 when toggled and frame 0 otherwise. Press and release work as in the scaling
 * button, and the sprite is enlarged while the tracked touch is held. A release inside the bounds
 * fires OnReleasedInside. If AutoToggle is set, it then flips the state and fires OnToggled with
 * the new value.
 */
using static Game;
using UnityEngine;

public class InterfaceButtonScaleToggle:InterfaceComponent, ISprite
{
	public event ButtonReleaseInsideEvent OnReleasedInside;
	public event ButtonToggleEvent OnToggled;
	
	bool isButtonDown = false;
	
	VSTouch lastTouch;
	
	Vector2 scaleChange;
	
	SpriteData buttonSprite;
	StringInfo buttonText;
	
	SpriteAnimation buttonStateAnimation;
	
	bool isToggled;
	
	/// <summary>
	/// When false, releases inside still fire OnReleasedInside but leave the state unchanged, so
	/// the owner can set IsToggled itself.
	/// </summary>
	bool autoToggle = true;
	public bool AutoToggle{
		get{ return autoToggle; }
		set{ autoToggle = value; }
	}
	
	#region ISprite implementation
	
	public string Text { get { return buttonText != null ? buttonText.Text : string.Empty; } set {if( buttonText != null ){ buttonText.Text = value; } } }
	/// <summary>
	/// Setting the state from code updates the shown frame but does not raise OnToggled.
	/// </summary>
	public bool IsToggled { get { return isToggled;} set { isToggled = value; UpdateToggledState();} }
	/// <summary>
	/// Reads buttonStateAnimation without a null check, and the constructor calls it, so a state
	/// animation must always be supplied.
	/// </summary>
	void UpdateToggledState()
	{
		// Update our current toggle-state
		buttonStateAnimation.SelectFrame( isToggled ? 1 : 0 );
		buttonSprite.UpdateUV( buttonStateAnimation.Frame );
	}
	
	public Color Color { get { return buttonText != null ? buttonText.Color : Color.white; } set {if(buttonText != null){ buttonText.Color = value;} } }
	public Vector2 Origin { get { return buttonSprite.Origin; } set { buttonSprite.Origin = value; UpdateTextPosition();} }
	public float Rotation { get { return buttonSprite.Rotation; } set { buttonSprite.Rotation = value;  if(buttonText != null){ buttonText.Rotation = value;} } }
	public bool Visible { get { return buttonSprite.Visible; } set { buttonSprite.Visible = value; if(buttonText != null){ buttonText.Visible = value;} } }
	public Vector2 Scale { get { return buttonSprite.Scale; } set { buttonSprite.Scale = value; if(buttonText != null){ buttonText.Scale = value; UpdateTextPosition();} } }
	public void SetScale(float scale){ Scale = new Vector2(scale, scale); }
	public Vector2 Position { get { return buttonSprite.Position; } set { buttonSprite.Position = value; UpdateTextPosition();} }
	
	void UpdateTextPosition()
	{
		if( buttonText != null ){ // An optional button without text?
			Vector2 pos = buttonSprite.Position;
			
			pos += buttonSprite.Size * 0.5f;
			pos -= buttonSprite.Origin;
			
			buttonText.Position = pos;
		}
	}
	
	#endregion	
	
	Vector2 previousScale;
	
	public InterfaceButtonScaleToggle(SpriteData buttonBackground, SpriteAnimation buttonStateAnim, StringInfo textInfo, float touchScaleChange):base()
	{
		buttonStateAnimation = buttonStateAnim;
		
		buttonSprite = buttonBackground;
		buttonText = textInfo;
		scaleChange = new Vector2(touchScaleChange, touchScaleChange);
		
		if(buttonText != null){ 
			buttonText.Anchor = TextAnchor.MiddleCenter;
			UpdateTextPosition();
		}
		// Shows frame 0 from the start, since isToggled begins false.
		UpdateToggledState();
	}

	override internal void OnTouchBegan (VSTouch t)
	{
		if(!isButtonDown){
			if( buttonSprite.GetBounds().Contains(t.Position) )
			{
				isButtonDown = true;
				lastTouch = t;
				
				previousScale = buttonSprite.Scale;
				
				buttonSprite.Scale = previousScale + scaleChange;
			}
		}
	}
	
	override internal void OnTouchEnded (VSTouch t)
	{
		if( isButtonDown && t == lastTouch )
		{
			if( buttonSprite.GetBounds().Contains(t.Position) )
			{
				if( OnReleasedInside != null )
					OnReleasedInside();
			
				if(autoToggle)
				{
					// Goes through the IsToggled property so the frame has changed before
					// OnToggled receives the new value. A release outside the bounds only restores
					// the scale.
					IsToggled = !isToggled;
					if(OnToggled != null)
						OnToggled(isToggled);
				}
			}
			
			isButtonDown = false;
			lastTouch = null;
			
			// Runs after the event handlers, so they still see the enlarged sprite.
			buttonSprite.Scale = previousScale;
		}	
	}

	override internal void Dispose ()
	{
		if(buttonText != null)
		{
			buttonText.Text = string.Empty;
			buttonText = null;
		}
		if(buttonSprite != null)
		{
			buttonSprite.Dispose();
			buttonSprite = null;
		}
	}
}
