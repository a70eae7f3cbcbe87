/*
 * Reflection over the public instance fields of an object, selected by type: a field is picked
 * when its declared type is T or derives from T. Fields come in declaration order (base class
 * first), which callers use as their start order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MideTra.Serializer
{
	public static class TypeUtils
	{
		public static List<MemberInfo> GetMembersByType<T>(object obj)
		{
			return GetMembersByType(typeof(T), obj.GetType());
		}

		public static List<MemberInfo> GetMembersByType<T>(Type type)
		{
			return GetMembersByType(typeof(T), type);
		}

		public static List<MemberInfo> GetMembersByType(Type memberType, object obj)
		{
			return GetMembersByType(memberType, obj.GetType());
		}

		private static List<MemberInfo> GetMembersByType(Type memberType, Type type)
		{
			return GetFields(type)
				.Where(field => memberType.IsAssignableFrom(field.FieldType))
				.Cast<MemberInfo>()
				.ToList();
		}

		public static Type GetMemberType(MemberInfo member)
		{
			return ((FieldInfo)member).FieldType;
		}

		public static object GetValue(MemberInfo member, object obj)
		{
			return ((FieldInfo)member).GetValue(obj);
		}

		/// <summary>
		/// The non-null values of the matching fields.
		/// </summary>
		public static List<T> GetMemberInstances<T>(this object obj)
		{
			return GetMembersByType<T>(obj)
				.Select(member => GetValue(member, obj))
				.Where(value => value != null)
				.Cast<T>()
				.ToList();
		}

		/// <summary>
		/// Fills each empty matching field with a new instance of its declared type.
		/// </summary>
		public static void MakeMemberInstances<T>(this object obj)
		{
			foreach (FieldInfo field in GetMembersByType<T>(obj))
			{
				if (field.GetValue(obj) == null && !field.FieldType.IsAbstract && !field.FieldType.IsInterface)
				{
					field.SetValue(obj, Activator.CreateInstance(field.FieldType));
				}
			}
		}

		public static void RemoveMemberInstances<T>(this object obj)
		{
			foreach (FieldInfo field in GetMembersByType<T>(obj))
			{
				field.SetValue(obj, null);
			}
		}

		/// <summary>
		/// Public instance fields, base class first, each class in declaration order.
		/// </summary>
		internal static List<FieldInfo> GetFields(Type type)
		{
			var result = new List<FieldInfo>();
			if (type.BaseType != null && type.BaseType != typeof(object))
			{
				result.AddRange(GetFields(type.BaseType));
			}
			result.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(field => field.MetadataToken));
			return result;
		}
	}
}
