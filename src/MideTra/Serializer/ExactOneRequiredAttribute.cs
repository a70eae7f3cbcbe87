/*
 * Marks a field that data must give exactly once; the Serializer reports it when a table read
 * into the class lacks the key or holds a list for it.
 */
using System;

namespace MideTra.Serializer
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ExactOneRequiredAttribute : Attribute
	{
	}
}
