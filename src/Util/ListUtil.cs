/*
 * List helpers. The autofill methods treat a list as an array indexed by number that grows on
 * demand: reading or writing past the end first pads the list with the fill value up to that
 * index. SwapRemoveAt removes in constant time by moving the last element into the gap, so it
 * does not keep order.
 */
using System;
using System.Collections.Generic;

namespace Game.Util
{
	public static class ListUtil
	{
		public static List<B> SelectIntoNewList<A, B>(List<A> source, Func<A, B> select)
		{
			var result = new List<B>(source.Count);
			for (int i = 0, n = source.Count; i < n; i++)
				result.Add(select(source[i]));
			return result;
		}

		public static List<T> MakeFilled<T>(int count, T value)
		{
			var result = new List<T>(count);
			Add(result, value, count);
			return result;
		}

		/// <summary>
		/// Appends count copies of value.
		/// </summary>
		public static void Add<T>(this List<T> list, T value, int count)
		{
			for (int i = 0; i < count; i++)
				list.Add(value);
		}

		/// <summary>
		/// Appends count elements, each made by a fresh call to make.
		/// </summary>
		public static void Add<T>(this List<T> list, Func<T> make, int count)
		{
			for (int i = 0; i < count; i++)
				list.Add(make());
		}

		private static void Autofill<T>(List<T> list, int index, T fill)
		{
			while (list.Count <= index)
				list.Add(fill);
		}

		public static T GetWithAutofill<T>(this List<T> list, int index, T fill = default)
		{
			Autofill(list, index, fill);
			return list[index];
		}

		public static void SetWithAutofill<T>(this List<T> list, int index, T value, T fill = default)
		{
			Autofill(list, index, fill);
			list[index] = value;
		}

		public static void AddWithAutofill(this List<int> list, int index, int amount)
		{
			Autofill(list, index, 0);
			list[index] += amount;
		}

		public static T RemoveLast<T>(this List<T> list)
		{
			int last = list.Count - 1;
			T item = list[last];
			list.RemoveAt(last);
			return item;
		}

		/// <summary>
		/// Returns the removed element; the last element takes its place.
		/// </summary>
		public static T SwapRemoveAt<T>(this List<T> list, int index)
		{
			T item = list[index];
			int last = list.Count - 1;
			list[index] = list[last];
			list.RemoveAt(last);
			return item;
		}

		public static void ReverseInPlace<T>(this List<T> list)
		{
			list.Reverse();
		}

		/// <summary>
		/// Empties every queue, then the list itself.
		/// </summary>
		public static void Clear<T>(List<Queue<T>> list)
		{
			foreach (var queue in list)
				queue.Clear();
			list.Clear();
		}

		public static int Sum(List<int> list)
		{
			int sum = 0;
			for (int i = 0, n = list.Count; i < n; i++)
				sum += list[i];
			return sum;
		}

		/// <summary>
		/// Same length and equal elements in the same order; two nulls are equal, one null is not.
		/// </summary>
		public static bool ElementsEqual<T>(List<T> a, List<T> b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Count != b.Count)
				return false;
			var cmp = EqualityComparer<T>.Default;
			for (int i = 0, n = a.Count; i < n; i++)
			{
				if (!cmp.Equals(a[i], b[i]))
					return false;
			}
			return true;
		}
	}
}
