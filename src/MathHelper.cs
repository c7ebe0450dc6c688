/*
 * Static 2D math helpers in radians that keep angles within [-Pi, Pi]; the TurnToFace overloads
 * and TurnToFaceLerp step an angle toward a target the shorter way round, using WrapAnglePi.
 */
using UnityEngine;

public static class MathHelper
{
	public const float Pi = 3.14159274f;

	public const float HalfPi = 1.57079637f;

	public const float TwoPi = 6.28318548f;

	public static Vector2 Normalize(Vector2 v2)
	{
		return v2 / v2.magnitude;
	}

	public static int Max(int a, int b)
	{
		if (a > b)
		{
			return a;
		}
		return b;
	}

	public static int Min(int a, int b)
	{
		if (a > b)
		{
			return b;
		}
		return a;
	}

	public static int Clamp(int value, int min, int max)
	{
		if (min > value)
		{
			return min;
		}
		if (max < value)
		{
			return max;
		}
		return value;
	}

	public static float TurnToFace(Vector2 position, Vector2 faceThis, float currentAngle, float speed)
	{
		float deltaX = faceThis.x - position.x;
		float deltaY = faceThis.y - position.y;
		float desiredAngle = Mathf.Atan2(deltaY, deltaX);
		return MathHelper.TurnToFace(currentAngle, desiredAngle, speed);
	}

	/// <summary>
	/// Wrapping the difference first picks the short way: from 3.0 toward -3.0 the raw -6.0 becomes
	/// about 0.283, so with speed 0.1 the result is 3.1, not a step backward.
	/// </summary>
	public static float TurnToFace(float currentAngle, float desiredAngle, float speed)
	{
		float difference = MathHelper.WrapAnglePi(desiredAngle - currentAngle);
		difference = Mathf.Clamp(difference, -speed, speed);
		return MathHelper.WrapAnglePi(currentAngle + difference);
	}

	public static float TurnToFaceLerp(float currentAngle, float desiredAngle, float lerp)
	{
		float difference = MathHelper.WrapAnglePi(desiredAngle - currentAngle);
		return MathHelper.WrapAnglePi(currentAngle + difference * lerp);
	}

	/// <summary>
	/// Rotates the vector in place by the standard 2D rotation matrix.
	/// </summary>
	public static void RotateVector(ref Vector2 vector, float radians)
	{
		float sin = Mathf.Sin(radians);
		float cos = Mathf.Cos(radians);
		float newX = cos * vector.x - sin * vector.y;
		float newY = sin * vector.x + cos * vector.y;
		vector.x = newX;
		vector.y = newY;
	}

	/// <summary>
	/// Loops rather than adding once, so any multiple of TwoPi is removed; e.g. 7.0 becomes about
	/// 0.717.
	/// </summary>
	public static float WrapAnglePi(float radians)
	{
		while (radians < -MathHelper.Pi)
		{
			radians += MathHelper.TwoPi;
		}
		while (radians > MathHelper.Pi)
		{
			radians -= MathHelper.TwoPi;
		}
		return radians;
	}

	/// <summary>
	/// Projects the point onto the segment: at or before the first end, or at or past the second,
	/// that end's distance is used; e.g. segment (0,0)-(10,0) and point (4,3) give projection 40 of
	/// 100, closest point (4,0), distance 3.
	/// </summary>
	public static float DistanceBetweenPointAndLineSegment(Vector2 point, Vector2 lineEndPoint1, Vector2 lineEndPoint2)
	{
		Vector2 segment = lineEndPoint2 - lineEndPoint1;
		Vector2 toPoint = point - lineEndPoint1;
		float projection = Vector2.Dot(toPoint, segment);
		if (projection <= 0f)
		{
			return Vector2.Distance(point, lineEndPoint1);
		}
		float segmentLengthSquared = Vector2.Dot(segment, segment);
		if (segmentLengthSquared <= projection)
		{
			return Vector2.Distance(point, lineEndPoint2);
		}
		float fraction = projection / segmentLengthSquared;
		Vector2 closestPoint = lineEndPoint1 + segment * fraction;
		return Vector2.Distance(point, closestPoint);
	}
}
