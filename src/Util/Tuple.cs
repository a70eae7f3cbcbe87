/*
 * Small mutable value types holding two or three values in public fields, each with a Make factory
 * that sets them all.
 */
using System;

namespace Game.Util
{
	public struct Tuple<T1, T2>
	{
		public T1 i1;
		public T2 i2;

		public static Tuple<T1, T2> Make(T1 a, T2 b)
		{
			return new Tuple<T1, T2>() { i1 = a, i2 = b };
		}
	}

	public struct Tuple<T1, T2, T3>
	{
		public T1 i1;
		public T2 i2;
		public T3 i3;

		public static Tuple<T1, T2, T3> Make(T1 a, T2 b, T3 c)
		{
			return new Tuple<T1, T2, T3>() { i1 = a, i2 = b, i3 = c };
		}
	}
}
