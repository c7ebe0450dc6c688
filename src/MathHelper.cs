using UnityEngine;

public static class MathHelper
{
	public const float Pi = 3.14159274f;

	public const float HalfPi = 1.57079637f;

	public const float TwoPi = 6.28318548f;

	public static Vector2 Normalize(Vector2 v2)
	{
		// A zero vector divides by zero magnitude and yields NaN components.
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
		float num = faceThis.x - position.x;
		float num2 = faceThis.y - position.y;
		float num3 = Mathf.Atan2(num2, num);
		return MathHelper.TurnToFace(currentAngle, num3, speed);
	}

	public static float TurnToFace(float currentAngle, float desiredAngle, float speed)
	{
		// Wrapping first makes the turn take the shorter way; from 3.0 to -3.0 the difference
		// wraps to about 0.28, not -6.0.
		float num = MathHelper.WrapAnglePi(desiredAngle - currentAngle);
		// Limits one step to speed radians either way.
		num = Mathf.Clamp(num, -speed, speed);
		return MathHelper.WrapAnglePi(currentAngle + num);
	}

	public static float TurnToFaceLerp(float currentAngle, float desiredAngle, float lerp)
	{
		float num = MathHelper.WrapAnglePi(desiredAngle - currentAngle);
		return MathHelper.WrapAnglePi(currentAngle + num * lerp);
	}

	public static void RotateVector(ref Vector2 vector, float radians)
	{
		float num = Mathf.Sin(radians);
		float num2 = Mathf.Cos(radians);
		float num3 = num2 * vector.x - num * vector.y;
		float num4 = num * vector.x + num2 * vector.y;
		vector.x = num3;
		vector.y = num4;
	}

	public static float WrapAnglePi(float radians)
	{
		// Loops rather than using modulo, so very large angles take many iterations; the result
		// lies in [-Pi, Pi].
		while (radians < -3.14159274f)
		{
			radians += MathHelper.TwoPi;
		}
		while (radians > MathHelper.Pi)
		{
			radians -= MathHelper.TwoPi;
		}
		return radians;
	}

	public static float DistanceBetweenPointAndLineSegment(Vector2 point, Vector2 lineEndPoint1, Vector2 lineEndPoint2)
	{
		Vector2 rhs = lineEndPoint2 - lineEndPoint1;
		Vector2 lhs = point - lineEndPoint1;
		// A projection at or before the first end point means that end point is nearest.
		float num = Vector2.Dot(lhs, rhs);
		if (num <= 0f)
		{
			return Vector2.Distance(point, lineEndPoint1);
		}
		float num2 = Vector2.Dot(rhs, rhs);
		// A projection at or past the segment length squared means the second end point is
		// nearest; a zero-length segment is handled by the first check.
		if (num2 <= num)
		{
			return Vector2.Distance(point, lineEndPoint2);
		}
		float d = num / num2;
		Vector2 b = lineEndPoint1 + rhs * d;
		return Vector2.Distance(point, b);
	}
}
