/*
 * Implements a pressable sprite button with optional centred text. Only the first touch that
 * begins inside the sprite's bounds is tracked, and only the end of that same touch releases the
 * button. OnReleasedInside fires only when that touch ends inside the bounds, so lifting the
 * finger outside cancels the press. A state animation, when given, shows frame 1 while the button
 * is held and frame 0 after release.
 */
using static Game;
using UnityEngine;

public class InterfaceButton:InterfaceComponent, ISprite
{
	public event ButtonReleaseInsideEvent OnReleasedInside;
	
	bool isButtonDown = false;
	
	VSTouch lastTouch;
	
	SpriteData buttonSprite;
	StringInfo buttonText;
	
	SpriteAnimation buttonStateAnimation;
	
	Vector2 stringOffset = Vector2.zero;
	
	#region ISprite implementation
	
	public string Text { get { return buttonText != null ? buttonText.Text : string.Empty; } set { if(buttonText != null){ buttonText.Text = value;} } }
	
	public Vector2 StringOffset
	{
		get{ return stringOffset;}
		set
		{
			stringOffset = value;
			UpdateTextPosition();
		}
	}

	public Color Color { get { return buttonText != null ? buttonText.Color : Color.white; } set {if(buttonText != null){ buttonText.Color = value;} } }
	public Vector2 Origin { get { return buttonSprite.Origin; } set { buttonSprite.Origin = value; UpdateTextPosition();} }
	public float Rotation { get { return buttonSprite.Rotation; } set { buttonSprite.Rotation = value; if(buttonText != null){ buttonText.Rotation = value;} } }
	public bool Visible { get { return buttonSprite.Visible; } set { buttonSprite.Visible = value; if(buttonText != null){ buttonText.Visible = value;} } }
	public Vector2 Scale { get { return buttonSprite.Scale; } set { buttonSprite.Scale = value; if(buttonText != null){ buttonText.Scale = value;} UpdateTextPosition();} }
	public void SetScale(float scale){ Scale = new Vector2(scale, scale); }
	public Vector2 Position { get { return buttonSprite.Position; } set { buttonSprite.Position = value; UpdateTextPosition();} }
	
	/// <summary>
	/// Places the text anchor at the sprite's centre, corrected by origin and StringOffset.
	/// Example: position (100,200), size (80,40), origin (0,0) and offset (0,-2) give (140,218).
	/// </summary>
	void UpdateTextPosition()
	{
		if( buttonText != null ){ // An optional button without text?
			Vector2 pos = buttonSprite.Position;
			
			pos += Vector2.right * buttonSprite.Size.x * 0.5f;
			pos += Vector2.up * buttonSprite.Size.y * 0.5f;
			pos -= buttonSprite.Origin;
			
			pos += stringOffset;
			
			buttonText.Position = pos;
		}
	}
	
	#endregion
	
	public InterfaceButton(SpriteData buttonBackground, SpriteAnimation buttonStateAnim, StringInfo textInfo):base()
	{
		buttonSprite = buttonBackground;
		
		buttonStateAnimation = buttonStateAnim;
		
		buttonText = textInfo;
		if( buttonText != null )
		{
			// MiddleCenter makes the point computed by UpdateTextPosition the middle of the text
			// rather than a corner.
			buttonText.Anchor = TextAnchor.MiddleCenter;
			UpdateTextPosition();
		}
	}

	override internal void OnTouchBegan (VSTouch t)
	{
		// A second touch that begins while one is held is ignored.
		if(!isButtonDown){
			if( buttonSprite.GetBounds().Contains(t.Position) )
			{
				isButtonDown = true;
				lastTouch = t;
				
				// Button clicked!
				if ( buttonStateAnimation != null )
				{
					buttonStateAnimation.SelectFrame(1);
					buttonSprite.UpdateUV( buttonStateAnimation.Frame );
				}
			}
		}
	}
	
	override internal void OnTouchEnded (VSTouch t)
	{
		// Touch ends from other touches are ignored. The event fires before the held state and the
		// frame are reset.
		if( isButtonDown && t == lastTouch )
		{
			if( buttonSprite.GetBounds().Contains(t.Position) && OnReleasedInside != null )
				OnReleasedInside();
			
			isButtonDown = false;
			lastTouch = null;
			
			// Button is released
			if(buttonStateAnimation != null)
			{
				buttonStateAnimation.SelectFrame(0);
				buttonSprite.UpdateUV( buttonStateAnimation.Frame );
			}
		}	
	}

	override internal void Dispose ()
	{
		// The text is emptied rather than disposed, and the sprite is disposed and set to null, so
		// ISprite members that read buttonSprite must not be used afterwards.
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
