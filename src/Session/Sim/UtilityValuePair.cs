using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Game.Session.Sim
{
	/// <summary>
	/// A pair of a utility type and a notional value. These are used in things
	/// that make, supply, or require utilities.  The actual meaning of the value
	/// depends on what the actual use is.
	/// </summary>
	[DebuggerDisplay("Utility: {type} => {value}")]
	public struct UtilityValuePair : IEquatable<UtilityValuePair>
	{
		/// <summary>
		/// What type of utility is this value for
		/// </summary>
		public Session.Board.RangeType type;

		/// <summary>
		/// How much of the resource - basically, an amount or quantity.
		/// In many cases, this is really how much should be received per time
		/// unit (presumably hours).
		/// </summary>
		public float value;

		/// <summary>
		/// Whether this value pair is exactly the same as another value pair
		/// </summary>
		/// <param name="other">Value pair to compare to this one</param>
		/// <returns>True if the two are identical, false if they are different</returns>
		public bool Equals(UtilityValuePair other)
		{
			// Values are compared exactly as floats, so 0.1+0.2 does not equal 0.3.
			return other.type == this.type && other.value == this.value;
		}

		/// <summary>
		/// Whether this value pair is exactly the same as another object
		/// </summary>
		/// <param name="obj">Object to compare to</param>
		/// <returns>True if the object is a UtilityValuePair and is identical to this
		/// one, false if it's another type of object or is different</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is UtilityValuePair))
			{
				return false;
			}
			UtilityValuePair other = (UtilityValuePair)obj;
			return Equals(other);
		}

		/// <summary>
		/// Convert this value pair to a simple hash code.
		/// </summary>
		/// <returns>Hash code for this value pair</returns>
		public override int GetHashCode()
		{
			// Some polish on the value is required
			// for fractional differences, so that non-integral
			// values can have the same hashcode when identical.
			return (int)type << 8 ^ (int)(value * 64f) ^ (int)value;
		}
	}

	public static class UtilityValuePairExtensionMethods
	{
		/// <summary>
		/// Find the index of the given utility in the given list
		/// </summary>
		/// <param name="list">List of UtilityValuePairs</param>
		/// <param name="type">RangeType to look for</param>
		/// <returns>Index into list of the matching UtilityValuePair or -1</returns>
		public static int IndexOfUtilityValuePair(this List<UtilityValuePair> list, Session.Board.RangeType type)
		{
			for (int i = 0, count = list.Count; i < count; ++i)
			{
				if (list[i].type == type)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
