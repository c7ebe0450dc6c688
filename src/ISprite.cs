/*
 * Declares sprite members: position, origin, scale, rotation, color, visibility, and a
 * uniform-scale setter.
 */
using UnityEngine;

public interface ISprite
{
	Vector2 Position { get; set; }

	Vector2 Origin { get; set; }

	Vector2 Scale { get; set; }

    void SetScale(float scale);

    float Rotation { get; set; }

	Color Color { get; set; }

	bool Visible { get; set; }
}
