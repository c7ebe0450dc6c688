using UnityEngine;

//Represents the way sprites should be blitted to the screen, and their effects.
public enum SpriteEffects
{
	/// <summary>
	/// Mirroring applied when the sprite is drawn.
	/// </summary>
	None,
	FlipHorizontal,
	FlipVertical
};
