using System;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

namespace Game.Systems
{
	// List of debuggable strings for Unit tag lists.
	[DebuggerDisplay("TagList: {ToDebugString()}")]
	public class TagList : List<string>
	{
		public TagList()
		{
		}
		public TagList(IEnumerable<string> source): base(source)
		{
		}

		/// <summary>
		/// An empty candidate list gives false.
		/// </summary>
		public bool ContainsAtLeastOneOf(TagList candidates)
		{
			for (int i = 0, j = candidates.Count; i < j; i++)
			{
				if (this.Contains(candidates[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty candidate list gives true.
		/// </summary>
		public bool ContainsAllOf(TagList candidates)
		{
			for (int i = 0, j = candidates.Count; i < j; i++)
			{
				if (!this.Contains(candidates[i]))
				{
					return false;
				}
			}
			return true;
		}

		internal string ToDebugString()
		{
			return string.Join(" ", this.ToArray());
		}
	}
}
