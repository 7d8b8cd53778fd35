/*
 * Holds a spawned emote slice with its angle and size in degrees, and tests whether a direction or
 * angle falls inside that arc.
 */
using UnityEngine;

namespace Bralezo.Scripts.Menus.EmoteMenu
{
	public class SpawnedEmoteSliceData
	{
		public SpawnedEmoteSliceData(EmoteSlice slice, float angle, float size)
		{
			Slice = slice;
			Angle = angle;
			Size = size;
		}

		public EmoteSlice Slice { get; private set; }
		public float Angle { get; private set; }
		public float Size { get; private set; }

		public bool IsVectorPointingToSlice(Vector2 vector)
		{
			if (vector.sqrMagnitude <= Mathf.Epsilon)
			{
				return false;
			}

			var angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
			return IsAnglePointingToSlice(angle);
		}

		public bool IsAnglePointingToSlice(float angle)
		{
			var size = Mathf.Clamp(Size, 0, 360);
			if (size <= 0)
			{
				return false;
			}

			if (size >= 360)
			{
				return true;
			}

			// The arc runs backwards by size from Angle minus 90. For Angle 90 and size 60, start
			// is 0 and end is 300. Since end exceeds start, the match is 300 up to 360.
			var startAngle = Mathf.Repeat(Angle - 90f, 360f);
			var endAngle = Mathf.Repeat(startAngle - size, 360f);
			var normalizedAngle = Mathf.Repeat(angle, 360f);
			if (endAngle <= startAngle)
			{
				return normalizedAngle >= endAngle && normalizedAngle < startAngle;
			}

			return normalizedAngle >= endAngle || normalizedAngle < startAngle;
		}
	}
}
