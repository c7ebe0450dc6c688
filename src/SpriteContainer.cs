/*
 * Groups ISprite objects under one shared transform. Each mounted sprite keeps local values
 * captured when it was added, and every container setter recomputes the children from them. A
 * child's position is its local position scaled per axis by the container's scale, plus the
 * container's position. Its scale is the per-axis product, its rotation the sum and its colour the
 * product. Rotation does not move children around the container.
 */
using UnityEngine;
using System.Collections;

public class SpriteContainer:ISprite
{
	public class SpriteMountInfo
	{
		public Vector2 LocalPosition;
		public Vector2 LocalScale;
		public float LocalRotation;
		public Color LocalColor;
		
		public ISprite Sprite;
	}
	
	protected ArrayList mountedSprites;
	
	protected float m_rotation;
	protected Vector2 m_position = Vector2.zero;
	protected bool m_visible = true;
	protected Color m_color = Color.white;
	protected Vector2 m_scale = new Vector2(1,1);
	
	public SpriteContainer()
	{ 
		mountedSprites = new ArrayList();
	}
	
	public int Count { get { return mountedSprites.Count; } }
	
	public SpriteMountInfo this[int index]
	{
	    get 
		{ 
			return mountedSprites[index] as SpriteMountInfo;
		}
	}
	
	public bool Visible 
	{ 
		get{ return m_visible; } 
		set
		{
			m_visible = value;
			for(int i=0 ; i < mountedSprites.Count ; ++i)
			{
				SpriteMountInfo sm = (SpriteMountInfo)mountedSprites[i];
				sm.Sprite.Visible = m_visible;
			}
		}
	}
	public Vector2 Position 
	{ 
		get{ return m_position; } 
		set{
			m_position = value;
			
			for(int i=0 ; i < mountedSprites.Count ; ++i)
			{
				SpriteMountInfo sm = (SpriteMountInfo)mountedSprites[i];
				
				Vector2 newPos = Vector2.zero;
				newPos.x = sm.LocalPosition.x * m_scale.x;
				newPos.y = sm.LocalPosition.y * m_scale.y;
				
				sm.Sprite.Position = newPos + m_position;
			}
		} 
	}
	/// <summary>
	/// The container has no origin: reads return zero and writes only log an error.
	/// </summary>
	public Vector2 Origin 
	{ 
		get{ return Vector2.zero; } 
		set
		{
			Debug.LogError("SpriteContainer origin functionality not implemented!");
		}
	}
	public Color Color 
	{ 
		get{ return m_color; } 
		set
		{
			m_color = value;
			
			for(int i=0 ; i < mountedSprites.Count ; ++i)
			{
				SpriteMountInfo sm = (SpriteMountInfo)mountedSprites[i];
				sm.Sprite.Color = m_color * sm.LocalColor;
			}
		} 
	}
	public float Rotation 
	{
		get{ return m_rotation; } 
		set{
			m_rotation = value;
			for(int i=0 ; i < mountedSprites.Count ; ++i)
			{
				SpriteMountInfo sm = (SpriteMountInfo)mountedSprites[i];
				sm.Sprite.Rotation = m_rotation + sm.LocalRotation;
			}
		}
	}
	public Vector2 Scale 
	{ 
		get{ return m_scale; } 
		set
		{ 
			m_scale = value;
			
			for(int i=0 ; i < mountedSprites.Count ; ++i)
			{
				SpriteMountInfo sm = (SpriteMountInfo)mountedSprites[i];
				Vector2 newScale = Vector2.zero;
				newScale.x = m_scale.x * sm.LocalScale.x;
				newScale.y = m_scale.y * sm.LocalScale.y;
				sm.Sprite.Scale = newScale;
				
				Vector2 newPos = Vector2.zero;
				newPos.x = sm.LocalPosition.x * m_scale.x;
				newPos.y = sm.LocalPosition.y * m_scale.y;
				
				sm.Sprite.Position = newPos + m_position;
			}
		}
	}
	/// <summary>
	/// Same effect as setting Scale to (scale, scale), but writes the fields directly.
	/// </summary>
	public void SetScale(float scale)
	{
		m_scale.x = m_scale.y = scale;
		
		for(int i=0 ; i < mountedSprites.Count ; ++i)
		{
			SpriteMountInfo sm = (SpriteMountInfo)mountedSprites[i];
			Vector2 newScale = Vector2.zero;
			newScale.x = m_scale.x * sm.LocalScale.x;
			newScale.y = m_scale.y * sm.LocalScale.y;
			sm.Sprite.Scale = newScale;
			
			Vector2 newPos = Vector2.zero;
			newPos.x = sm.LocalPosition.x * m_scale.x;
			newPos.y = sm.LocalPosition.y * m_scale.y;
			
			sm.Sprite.Position = newPos + m_position;
		}
	}
	
	/// <summary>
	/// Reapplies the container transform to one mount after its local values change. Colour and
	/// scale are assigned only when they differ; rotation and position are always written.
	/// </summary>
	public void UpdateMount(SpriteMountInfo sm)
	{
		sm.Sprite.Rotation = m_rotation + sm.LocalRotation;
		if( sm.Sprite.Color != m_color * sm.LocalColor)
			sm.Sprite.Color = m_color * sm.LocalColor;
		
		Vector2 newScale = Vector2.zero;
		newScale.x = m_scale.x * sm.LocalScale.x;
		newScale.y = m_scale.y * sm.LocalScale.y;
		
		if( sm.Sprite.Scale != newScale )
			sm.Sprite.Scale = newScale;
		
		Vector2 newPos = Vector2.zero;
		newPos.x = sm.LocalPosition.x * m_scale.x;
		newPos.y = sm.LocalPosition.y * m_scale.y;
		
		sm.Sprite.Position = newPos + m_position;
	}
	
	
	
	public SpriteMountInfo Add(ISprite s)
	{
		SpriteMountInfo sm = new SpriteMountInfo();
		// Local values come from the sprite's current state. Position and rotation are taken
		// relative to the container; scale and colour are kept as they are, not divided by the
		// container's. Example: a container at (100,50) and a sprite at (110,60) give local
		// (10,10); a later Scale of (2,2) moves the sprite to (120,70) and doubles its scale.
		sm.LocalPosition 	= s.Position - m_position;
		sm.LocalRotation 	= s.Rotation - m_rotation;
		sm.LocalScale		= s.Scale;
		sm.LocalColor		= s.Color;
		
		sm.Sprite = s;
		s.Visible = m_visible;
		
		mountedSprites.Add(sm);
		
		return sm;
	}
	
	public void Clear()
	{
		// Disposes mounted SpriteData, empties StringInfo text and clears nested containers; other
		// ISprite kinds are only unlinked. The transform then returns to its defaults.
		foreach(SpriteMountInfo sm in mountedSprites)
		{
			if(sm.Sprite as SpriteData != null)
			{
				((SpriteData)sm.Sprite).Dispose();
			}
			else if(sm.Sprite as StringInfo != null)
			{
				((StringInfo)sm.Sprite).Text = string.Empty;
			}
			else if(sm.Sprite as SpriteContainer != null)
			{
				((SpriteContainer)sm.Sprite).Clear();
			}
		}
		
		mountedSprites.Clear();
		
		m_position = Vector2.zero;
		m_scale.x = m_scale.y = 1;
		m_visible = true;
		m_color = Color.white;
		m_rotation = 0;
	}
}
