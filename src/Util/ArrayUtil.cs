/*
 * Linear-scan extension methods that search an array with Equals, returning whether a value occurs
 * or the index of its first match, and -1 when it is absent.
 */
using System;

namespace Game.Util
{
	public static class ArrayUtil
	{
		public static bool ContainsValue<T>( this T[] array, T candidate )
		{
			for (int i = 0, end = array.Length; i < end; i++) {
				T t = array[i];
				if (t.Equals( candidate ))
					return true;
			}
			return false;
		}

		public static int IndexOfStruct<T>( this T[] array, T candidate ) where T : struct
		{
			for (int i = 0, end = array.Length; i < end; i++) {
				T t = array[i];
				if (t.Equals( candidate ))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Null is checked first, so a null candidate matches a null element instead of calling
		/// Equals on null.
		/// </summary>
		public static int IndexOf<T>( this T[] array, T candidate ) where T : class
		{
			for (int i = 0, end = array.Length; i < end; i++) {
				T t = array[i];
				if (t == null && candidate == null)
					return i;
				if (t != null && t.Equals( candidate ))
					return i;
			}
			return -1;
		}
	}
}
