/*
 * Draws, picks and shuffles on top of any IRandom. Integer ranges exclude the upper bound, data
 * ranges (RandomRange) include it.
 */
using System;
using System.Collections.Generic;

namespace MideTra.Math
{
	public static class RandomExtensions
	{
		/// <summary>
		/// Seeds from the clock ticks, for draws that need not repeat between runs.
		/// </summary>
		public static void Init(this IRandom rng, DateTime time)
		{
			long ticks = time.Ticks;
			rng.Init((uint)ticks ^ (uint)(ticks >> 32));
		}

		/// <summary>
		/// lo &lt;= result &lt; hi; an empty or reversed range gives lo.
		/// </summary>
		public static int Generate(this IRandom rng, int lo, int hi)
		{
			if (hi <= lo)
			{
				return lo;
			}
			long span = (long)hi - lo;
			return (int)(lo + rng.Generate() % span);
		}

		public static float Generate(this IRandom rng, float lo, float hi)
		{
			return lo + (hi - lo) * rng.GenerateFloat();
		}

		public static int Generate(this IRandom rng, RandomRange range)
		{
			return rng.Generate(range.from, range.to + 1);
		}

		public static float Generate(this IRandom rng, RandomRangeF range)
		{
			int samples = System.Math.Max(1, range.samples);
			float sum = 0;
			for (int i = 0; i < samples; i++)
			{
				sum += rng.Generate(range.from, range.to);
			}
			return sum / samples;
		}

		/// <summary>
		/// Uniform pick; an empty list gives the default value.
		/// </summary>
		public static T PickElement<T>(this IRandom rng, List<T> list)
		{
			if (list == null || list.Count == 0)
			{
				return default(T);
			}
			return list[rng.Generate(0, list.Count)];
		}

		/// <summary>
		/// Picks with probability proportional to the weight at the same index. With normalized set
		/// the weights are taken to add up to 1 already. Nothing to pick gives the default value.
		/// </summary>
		public static T PickElement<T>(this IRandom rng, List<T> list, List<float> weights, bool normalized)
		{
			if (list == null || list.Count == 0)
			{
				return default(T);
			}
			int count = System.Math.Min(list.Count, weights.Count);
			float total = 1;
			if (!normalized)
			{
				total = 0;
				for (int i = 0; i < count; i++)
				{
					total += weights[i];
				}
			}
			if (total <= 0)
			{
				return default(T);
			}
			float roll = rng.GenerateFloat() * total;
			for (int i = 0; i < count; i++)
			{
				roll -= weights[i];
				if (roll < 0)
				{
					return list[i];
				}
			}
			// Rounding can leave a tiny remainder; the last weighted element takes it.
			for (int i = count - 1; i >= 0; i--)
			{
				if (weights[i] > 0)
				{
					return list[i];
				}
			}
			return default(T);
		}

		/// <summary>
		/// Fisher-Yates shuffle in place.
		/// </summary>
		public static void Shuffle<T>(this IRandom rng, List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = rng.Generate(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}

		public static void Shuffle<T>(this List<T> list, IRandom rng)
		{
			rng.Shuffle(list);
		}
	}
}
