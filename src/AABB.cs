/*
 * Axis-aligned 2D box stored as Min and Max corners, rebuilt around a center by Update and tested
 * against other boxes for containment or overlap.
 */
using UnityEngine;

public class AABB
{
    public Vector2 Min;
    public Vector2 Max;

    public AABB()
    {
        Min = Vector2.zero;
        Max = Vector2.zero;
    }

    public AABB(Vector2 center, float size)
    {
        Update(center, size);
    }
  
    public AABB(Vector2 center, Vector2 size)
    {
        Update(center, size);
    }
	
    /// <summary>
    /// Radius is a half-extent on both axes: center (1,1) with radius 2 gives Min (-1,-1) and Max
    /// (3,3).
    /// </summary>
    public void Update(Vector2 center, float radius)
    {
        Min.x = center.x - radius;
        Max.x = center.x + radius;
        Min.y = center.y - radius;
        Max.y = center.y + radius;
    }

    /// <summary>
    /// Size is also a pair of half-extents, so size (2,1) spans 4 by 2.
    /// </summary>
    public void Update(Vector2 center, Vector2 size)
    {
        Min.x = center.x - size.x;
        Max.x = center.x + size.x;
        Min.y = center.y - size.y;
        Max.y = center.y + size.y;
    }

    public bool Contains(AABB bounds)
    {
        if(bounds.Min.x >= Min.x && bounds.Max.x <= Max.x)
            if (bounds.Min.y >= Min.y && bounds.Max.y <= Max.y)
                return true;
        return false;
    }

    /// <summary>
    /// Boxes whose edges only touch count as intersecting, because both tests reject only on strict
    /// comparisons.
    /// </summary>
    public bool Intersects(AABB bounds)
    {
        if (bounds.Min.x > Max.x || bounds.Max.x < Min.x)
            return false;
        if (bounds.Min.y > Max.y || bounds.Max.y < Min.y)
            return false;
        return true;
    }
}
