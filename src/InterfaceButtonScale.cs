/*
 * Implements a button that shows a press by enlarging its background sprite instead of switching
 * frames. The first touch that begins inside the sprite's bounds is tracked, and the sprite grows
 * by a fixed amount on both axes. When that touch ends, OnReleasedInside fires if it ended inside,
 * and then the saved scale is put back. Text, if any, stays centred on the sprite.
 */
using static Game;
using UnityEngine;

public class InterfaceButtonScale:InterfaceComponent, ISprite
{
	public event ButtonReleaseInsideEvent OnReleasedInside;
	
	bool isButtonDown = false;
	
	VSTouch lastTouch;
	
	/// <summary>
	/// The same amount is added to x and y: a touchScaleChange of 0.1 turns scale (1,1) into
	/// (1.1,1.1) while the button is held.
	/// </summary>
	Vector2 scaleChange;
	
	SpriteData buttonSprite;
	StringInfo buttonText;
	
	#region ISprite implementation
	
	public string Text { get { return buttonText != null ? buttonText.Text : string.Empty; } set {if( buttonText != null ){ buttonText.Text = value; } } }
	public Color Color { get { return buttonText != null ? buttonText.Color : Color.white; } set {if(buttonText != null){ buttonText.Color = value;} } }
	public Vector2 Origin { get { return buttonSprite.Origin; } set { buttonSprite.Origin = value; UpdateTextPosition();} }
	public float Rotation { get { return buttonSprite.Rotation; } set { buttonSprite.Rotation = value; if(buttonText != null){ buttonText.Rotation = value;} } }
	public bool Visible { get { return buttonSprite.Visible; } set { buttonSprite.Visible = value; if(buttonText != null){ buttonText.Visible = value;} } }
	public Vector2 Scale { get { return buttonSprite.Scale; } set { buttonSprite.Scale = value; if(buttonText != null){ buttonText.Scale = value;} UpdateTextPosition();} }
	public void SetScale(float scale){ Scale = new Vector2(scale, scale); }
	public Vector2 Position { get { return buttonSprite.Position; } set { buttonSprite.Position = value; UpdateTextPosition();} }
	
	void UpdateTextPosition()
	{
		if( buttonText != null ){ // An optional button without text?
			Vector2 pos = buttonSprite.Position;
			
			// Uses the sprite's centre minus its origin; unlike InterfaceButton, no extra text
			// offset is added.
			pos += buttonSprite.Size * 0.5f;
			pos -= buttonSprite.Origin;
			
			buttonText.Position = pos;
		}
	}
	
	#endregion	
	
	/// <summary>
	/// Sprite scale at the moment of the press, restored on release, so a Scale set while the
	/// button is held is overwritten.
	/// </summary>
	Vector2 previousScale;
	
	public InterfaceButtonScale(SpriteData buttonBackground, StringInfo textInfo, float touchScaleChange):base()
	{
		buttonSprite = buttonBackground;
		
		buttonText = textInfo;
		scaleChange = new Vector2(touchScaleChange, touchScaleChange);
		
		if(buttonText != null)
		{
			buttonText.Anchor = TextAnchor.MiddleCenter;
			UpdateTextPosition();
		}
	}
	
	override internal void OnTouchBegan (VSTouch t)
	{
		if(!isButtonDown){
			if( buttonSprite.GetBounds().Contains(t.Position) )
			{
				isButtonDown = true;
				lastTouch = t;
				
				previousScale = buttonSprite.Scale;
				
				// Only the sprite is resized, through buttonSprite directly, so the text keeps its
				// scale and position while the button is held.
				buttonSprite.Scale = previousScale + scaleChange;
			}
		}
	}
	
	override internal void OnTouchEnded (VSTouch t)
	{
		if( isButtonDown && t == lastTouch )
		{
			// The inside test runs while the sprite is still enlarged, before previousScale is
			// restored.
			if( buttonSprite.GetBounds().Contains(t.Position) && OnReleasedInside != null )
				OnReleasedInside();
			
			isButtonDown = false;
			lastTouch = null;
			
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
