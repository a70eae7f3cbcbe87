/*
 * Distance between two points under a p-norm: p of 2 is the straight-line distance, p of 1 the
 * sum of the axis distances.
 */
using System;

namespace Game.Util
{
	public static class VectorUtil
	{
		public static float Distance(float x1, float y1, float x2, float y2, float p)
		{
			double dx = Math.Abs(x2 - x1), dy = Math.Abs(y2 - y1);
			return (float)Math.Pow(Math.Pow(dx, p) + Math.Pow(dy, p), 1.0 / p);
		}
	}
}
