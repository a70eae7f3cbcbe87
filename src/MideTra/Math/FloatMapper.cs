/*
 * Piecewise-linear curve read from data: keys (ascending) map to values at the same index. Eval
 * interpolates between neighbouring keys and holds the first or last value outside them.
 */
using System.Collections.Generic;

namespace MideTra.Math
{
	public class FloatMapper
	{
		public List<float> keys = new List<float>();
		public List<float> values = new List<float>();

		public bool IsEmpty
		{
			get { return keys == null || values == null || keys.Count == 0 || values.Count == 0; }
		}

		/// <summary>
		/// An empty curve gives 0.
		/// </summary>
		public float Eval(float x)
		{
			if (IsEmpty)
			{
				return 0;
			}
			int count = System.Math.Min(keys.Count, values.Count);
			if (x <= keys[0])
			{
				return values[0];
			}
			for (int i = 1; i < count; i++)
			{
				if (x < keys[i])
				{
					float t = (x - keys[i - 1]) / (keys[i] - keys[i - 1]);
					return values[i - 1] + (values[i] - values[i - 1]) * t;
				}
			}
			return values[count - 1];
		}
	}
}
