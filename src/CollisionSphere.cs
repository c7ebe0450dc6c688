/*
 * Circle overlap tests that read only the x and y of WorldPosition; Offset is not used here.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CollisionSphere
{
	public float Radius;
	public Vector3 Offset;
	public Vector3 WorldPosition;

	public CollisionSphere()
	{
		
	}
	
	public bool Collide(CollisionSphere s2)
	{
		float _radiusSum = Radius + s2.Radius;
		float dx = s2.WorldPosition.x - WorldPosition.x;
		float dy = s2.WorldPosition.y - WorldPosition.y;
		// Strict less-than, so circles that only touch do not collide.
		return Mathf.Sqrt(dx * dx + dy * dy) < _radiusSum;		
	}
	
	public bool Collide(CollisionSphere s2, out Vector2 direction)
	{
		float _radiusSum = Radius + s2.Radius;
		direction.x = WorldPosition.x - s2.WorldPosition.x;
		direction.y = WorldPosition.y - s2.WorldPosition.y;
		float len = Mathf.Sqrt(direction.x * direction.x + direction.y * direction.y);
		if(len < _radiusSum)
		{
			// Unit vector from s2 toward this sphere: this at (3,0) and s2 at the origin, with
			// radius 2 each, give (1,0).
			direction = direction / len;
			return true;
		}
		return false;
	}
}
