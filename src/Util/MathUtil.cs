/*
 * Scalar helpers: clamping, linear interpolation and its inverse, range conversion, a modulus that
 * stays non-negative, snapping to steps, counting step boundaries crossed, and hour-of-day
 * intervals that wrap at midnight. Interpolation does not clamp, so t outside 0..1 extrapolates.
 */
using System;

namespace Game.Util
{
	public static class MathUtil
	{
		public static int Clamp(this int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp(this float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		/// <summary>
		/// For example, t of 0.25 between 10 and 20 gives 12.5.
		/// </summary>
		public static float Interpolate(float t, float a, float b)
		{
			return a + (b - a) * t;
		}

		/// <summary>
		/// The inverse of Interpolate: 12.5 between 10 and 20 gives 0.25.
		/// </summary>
		public static float Uninterpolate(float value, float a, float b)
		{
			return (value - a) / (b - a);
		}

		/// <summary>
		/// Maps value from the range a0..a1 onto b0..b1, e.g. 1 in 0..2 onto 10..20 gives 15.
		/// </summary>
		public static float ConvertRange(float value, float a0, float a1, float b0, float b1)
		{
			return Interpolate(Uninterpolate(value, a0, a1), b0, b1);
		}

		/// <summary>
		/// Unlike %, the result has the sign of the divisor, so -1 modulus 24 is 23.
		/// </summary>
		public static int Modulus(this int value, int divisor)
		{
			int r = value % divisor;
			return r < 0 ? r + divisor : r;
		}

		public static float Modulus(this float value, float divisor)
		{
			float r = value % divisor;
			return r < 0 ? r + divisor : r;
		}

		public static bool IsEven(this int value)
		{
			return (value & 1) == 0;
		}

		/// <summary>
		/// How many multiples of step lie in (from, to]; e.g. from 59 to 121 with a step of 60
		/// crosses 60 and 120, so 2.
		/// </summary>
		public static int CountIntervals(float from, float to, float step)
		{
			return (int)(Math.Floor(to / step) - Math.Floor(from / step));
		}

		/// <summary>
		/// Rounds to the nearest multiple of step: 12 with a step of 5 gives 10, 13 gives 15.
		/// </summary>
		public static float SnapTo(float value, int step)
		{
			return (float)Math.Round(value / step) * step;
		}

		public static int SnapTo(int value, int step)
		{
			return (int)Math.Round((float)value / step) * step;
		}

		public static float SnapUp(float value, int step)
		{
			return (float)Math.Ceiling(value / step) * step;
		}

		public static float SnapDown(float value, float step)
		{
			return (float)Math.Floor(value / step) * step;
		}

		/// <summary>
		/// Hours are taken modulo 24, and an interval whose end comes before its start wraps past
		/// midnight: 23 is inside 22..2, and so is 25. The start is inside and the end is not.
		/// </summary>
		public static bool InsideDailyInterval(this float time, float from, float to)
		{
			time = time.Modulus(24f);
			from = from.Modulus(24f);
			to = to.Modulus(24f);
			if (from <= to)
				return time >= from && time < to;
			return time >= from || time < to;
		}
	}
}
