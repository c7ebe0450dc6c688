/*
 * Joins a touch-routing collection with a sprite container, so one object forwards touches to its
 * children and also moves, scales, tints and hides them as a group.
 */
using UnityEngine;

public class InterfaceContainer:InterfaceCollection, ISprite
{
	SpriteContainer sprites = new SpriteContainer();

	public InterfaceContainer ()
	{
	}
	
	public SpriteContainer Sprites{ get{ return sprites;} }
	
	#region ISprite implementation

	public Color Color { get { return sprites.Color; } set { sprites.Color = value; } }
	public Vector2 Position { get { return sprites.Position; } set { sprites.Position = value; } }
	public float Rotation { get { return sprites.Rotation; } set { sprites.Rotation = value; } }
	public Vector2 Origin { get { return sprites.Origin; } set { sprites.Origin = value; } }
	public Vector2 Scale { get { return sprites.Scale; } set { sprites.Scale = value; } }
	public void SetScale(float scale){ sprites.SetScale(scale); }
	public bool Visible { get { return sprites.Visible; } set { sprites.Visible = value; } }
	
	#endregion
	
	public override void AddComponent (InterfaceComponent comp)
	{
		base.AddComponent (comp);
		
		ISprite s = comp as ISprite;
		if(s != null)
		{
			sprites.Add(s);
		}
	}
	
	/// <summary>
	/// Always mounts the sprite, and registers it for touches if it is also an interface component.
	/// The returned mount info lets callers change local offsets and reapply them with
	/// SpriteContainer.UpdateMount.
	/// </summary>
	public SpriteContainer.SpriteMountInfo AddComponent(ISprite s)
	{
		InterfaceComponent c = s as InterfaceComponent;
		if(c != null)
		{
			base.AddComponent (c);
		}
		
		return sprites.Add(s);
	}
	
	internal override void Dispose ()
	{
		base.Dispose ();
		sprites.Clear();
	}
}
