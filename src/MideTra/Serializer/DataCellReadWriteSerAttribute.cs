/*
 * Names the generated read and write code of a data class. No generated code exists here: the
 * Serializer reads and writes these classes by reflection and does not look at this attribute.
 */
using System;

namespace MideTra.Serializer
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DataCellReadWriteSerAttribute : Attribute
	{
		public DataCellReadWriteSerAttribute(Type type, string generatedMethodName)
		{
		}
	}
}
