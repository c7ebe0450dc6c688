/*
 * Builds a menu button from scabbard, blade, shimmer and text sprites cut from one sprite sheet,
 * all placed from Position minus Origin. Open tweens the scabbard's origin right by the text width
 * plus padding and fades the shimmer in, and Close slides it back. The setters push color,
 * rotation and scale onto the scabbard, blade and text sprites, and a touch ending inside the
 * blade raises OnReleasedInside.
 */
using System;
using UnityEngine;

public sealed class VSKatanaButton : InterfaceComponent, ISprite
{
	public enum ScabbardColorType
	{
		Red,
		Green
	}

	/// <summary>
	/// Gap between the shared left position and the text, also added to the open scabbard offset.
	/// </summary>
	private const int C_PADDING = 10;

	/// <summary>
	/// Ensures ChangeTextSprite applies the button scale factors to the text size only once.
	/// </summary>
	private bool textResized;

	private SpriteManager sprites;

	private SpriteTweener tweener;

	private SpriteAnimation scabbardColorAnim;

	private VSKatanaButton.ScabbardColorType scabbardColor;

	/// <summary>
	/// One handle for every tween this button starts, so Open and Close can stop a running one
	/// before starting their own.
	/// </summary>
	private SpriteTweenReference tween;

	private SpriteData scabbardSprite;

	private SpriteData bladeSprite;

	private SpriteData shimmerSprite;

	private SpriteData textSprite;

	private bool visible = true;

	private bool isOpen;

	private float rotation;

	private Vector2 origin;

	private Vector2 position;

	private Color color = Color.white;

	private Vector2 scale = new Vector2(1f, 1f);

	public VSKatanaButton.ScabbardColorType ScabbardColor
	{
		get
		{
			return this.scabbardColor;
		}
		set
		{
			this.scabbardColor = value;
			// The enum value doubles as the animation frame index: Red selects frame 0, Green
			// frame 1.
			this.scabbardColorAnim.SelectFrame((int)this.scabbardColor);
			this.scabbardSprite.UpdateUV(this.scabbardColorAnim.Frame);
		}
	}

	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			// The shimmer is left out; its visibility follows Open and Close alone.
			if (this.visible != value)
			{
				this.visible = value;
				this.scabbardSprite.Visible = this.visible;
				this.bladeSprite.Visible = this.visible;
				this.textSprite.Visible = this.visible;
			}
		}
	}

	public Color Color
	{
		get
		{
			return this.color;
		}
		set
		{
			this.color = value;
			this.scabbardSprite.Color = this.color;
			this.bladeSprite.Color = this.color;
			this.textSprite.Color = this.color;
		}
	}

	public float Rotation
	{
		get
		{
			return this.rotation;
		}
		set
		{
			this.rotation = value;
			this.scabbardSprite.Rotation = this.rotation;
			this.bladeSprite.Rotation = this.rotation;
			this.textSprite.Rotation = this.rotation;
		}
	}

	public Vector2 Scale
	{
		get
		{
			return this.scale;
		}
		set
		{
			this.scale = value;
			this.scabbardSprite.Scale = this.scale;
			this.bladeSprite.Scale = this.scale;
			this.textSprite.Scale = this.scale;
		}
	}

	public Vector2 Origin
	{
		get
		{
			return this.origin;
		}
		set
		{
			this.origin = value;
			this.UpdatePosition();
		}
	}

	public Vector2 Position
	{
		get
		{
			return this.position;
		}
		set
		{
			this.position = value;
			this.UpdatePosition();
		}
	}

	public event ButtonReleaseInsideEvent OnReleasedInside;

	public VSKatanaButton(SpriteManager sm, SpriteTweener t)
	{
		this.sprites = sm;
		this.tweener = t;
		if (this.tweener == null)
		{
			Debug.LogError("Tweener not set for VSKatanaButton!");
		}
		this.tween = new SpriteTweenReference();
		// Sheet rectangles and origins are fixed pixel values; blade and scabbard heights are
		// scaled by Constants.buttonScaleY here.
		this.bladeSprite = this.sprites.GetSprite(new Rect(336f, 423f, 459f, 83f));
		this.bladeSprite.Origin = new Vector2(254f, 42f);
		this.bladeSprite.Size = new Vector2(this.bladeSprite.Size.x, this.bladeSprite.Size.y * Constants.buttonScaleY);
		this.shimmerSprite = this.sprites.GetSprite(new Rect(803f, 124f, 129f, 36f));
		this.shimmerSprite.Origin = new Vector2(140f, 0f);
		this.shimmerSprite.Visible = false;
		// Starts from an empty rectangle; ChangeTextSprite assigns the real region later.
		this.textSprite = this.sprites.GetSprite(new Rect(0f, 0f, 0f, 0f));
		this.scabbardColorAnim = this.sprites.CreateAnimation(new Rect(2f, 156f, 498f, 190f), 1, 2, 0, 2, Vector2.zero);
		this.scabbardSprite = this.sprites.GetSprite(new Rect(2f, 156f, 498f, 95f));
		this.scabbardSprite.Origin = new Vector2(493f, 58f);
		this.scabbardSprite.Size = new Vector2(this.scabbardSprite.Size.x, this.scabbardSprite.Size.y * Constants.buttonScaleY);
		this.textResized = false;
	}

	public void Open(float delay)
	{
		if (!this.isOpen)
		{
			this.tween.Stop();
			this.shimmerSprite.Visible = true;
			// The scabbard moves for 0.15 seconds after the delay, and the shimmer starts fading
			// in 0.1 seconds after it, when the scabbard is two-thirds done.
			this.tweener.Origin(this.scabbardSprite, new Vector2(493f, 58f), new Vector2(493f + this.textSprite.Size.x + C_PADDING, 58f), delay, 0.15f, Easing.Mode.EaseOutQuad, null, this.tween);
			this.tweener.Color(this.shimmerSprite, ColorHelper.TransparentWhite, Color.white, 0.1f + delay, 0.1f, Easing.Mode.None, null, this.tween);
			this.isOpen = true;
		}
	}

	public void Close()
	{
		if (this.isOpen)
		{
			this.tween.Stop();
			this.shimmerSprite.Visible = false;
			// Starts from the current origin, so a half-finished Open still returns smoothly, in
			// 0.05 seconds with no delay.
			this.tweener.Origin(this.scabbardSprite, this.scabbardSprite.Origin, new Vector2(493f, 58f), 0f, 0.05f, Easing.Mode.None, null, this.tween);
			this.isOpen = false;
		}
	}

	public void SetScale(float s)
	{
		// Goes through the Scale setter so the new uniform scale reaches the sprites.
		this.scale.x = (this.scale.y = s);
		this.Scale = this.scale;
	}

	private void UpdatePosition()
	{
		Vector2 spritePosition = this.position - this.origin;
		this.scabbardSprite.Position = spritePosition;
		this.bladeSprite.Position = spritePosition;
		spritePosition.x -= C_PADDING;
		// The text's right edge sits C_PADDING left of the shared position, with y reduced by 10;
		// e.g. x 100 and text width 80 put its x at 10.
		this.textSprite.Position = spritePosition - Vector2.right * this.textSprite.Size.x - Vector2.up * 10f;
		this.shimmerSprite.Position = spritePosition;
	}

	public void ChangeTextSprite(Rect r)
	{
		this.sprites.ConfigureSprite(this.textSprite, r);
		if (!this.textResized)
		{
			this.textSprite.Size = new Vector2(this.textSprite.Size.x * Constants.buttonScaleX, this.textSprite.Size.y * Constants.buttonScaleY);
			this.textResized = true;
		}
		// The text is right-aligned by its width, so it is placed again for the new width.
		this.UpdatePosition();
	}

	internal override void Dispose()
	{
		this.scabbardSprite.Dispose();
		this.bladeSprite.Dispose();
		this.shimmerSprite.Dispose();
		this.textSprite.Dispose();
	}

	internal override void OnTouchEnded(Game.VSTouch t)
	{
		// Only the blade's bounds count as the hit area, and the event fires only when a handler
		// is attached.
		if (this.bladeSprite.GetBounds().Contains(t.Position) && this.OnReleasedInside != null)
		{
			this.OnReleasedInside();
		}
	}
}
