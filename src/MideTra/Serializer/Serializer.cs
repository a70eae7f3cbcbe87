/*
 * Turns objects into a plain tree and back. The tree is what SION prints and parses: Hashtable
 * (string keys) for objects and dictionaries, ArrayList for lists, arrays and sets, and string,
 * bool, double and null. Written this way:
 * - an object is a table of its public instance fields and its non-public [DataMember] fields,
 *   by field name, read in DataMember order; delegates are left out;
 * - enums are stored by number (reading also takes a member name), other numbers as double;
 * - dictionary keys become strings (enums by number) and are read back into the key type;
 * - Hashtable and ArrayList values pass through, with the objects inside them written as above.
 * With includeinfo, an object whose type differs from the declared one (every object at the top)
 * gets its type name under the key "_type", so Deserialize with no type, or with a base type,
 * rebuilds the right class. A type from a namespace added with AddImplicitNamespace(ns, true) is
 * written by its name within that namespace; reading tries the name as given, then inside each
 * added namespace. With compression, a field still equal to its value in a new instance is left
 * out (never an [ExactOneRequired] one), and reading keeps the new instance's value for it.
 * Reading reports bad data through the hooks and goes on with the rest:
 * - ErrorOnSpuriousData(name, data): a key with no field, or a value that does not fit the field;
 * - ErrorOnUnexpectedCollections(name): a list where one value belongs, or an [ExactOneRequired]
 *   field missing from its table;
 * - ErrorOnUnknownTypes(name, data): a type name that is unknown or does not fit the field.
 * Names read "Class.field". A value that cannot be read is left at the field's default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using MideTra.Services;

namespace MideTra.Serializer
{
	public class Serializer : IService
	{
		private const string TYPE_KEY = "_type";

		public Action<string, object> ErrorOnSpuriousData;
		public Action<string> ErrorOnUnexpectedCollections;
		public Action<string, object> ErrorOnUnknownTypes;

		private readonly List<string> _namespaces = new List<string>();
		private readonly HashSet<string> _shortNamespaces = new HashSet<string>();
		private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
		private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
		private readonly Dictionary<Type, DataFields> _fields = new Dictionary<Type, DataFields>();
		private readonly Dictionary<Type, object> _defaults = new Dictionary<Type, object>();

		private class DataFields
		{
			public List<FieldInfo> list = new List<FieldInfo>();
			public Dictionary<string, FieldInfo> byname = new Dictionary<string, FieldInfo>();
			public HashSet<FieldInfo> required = new HashSet<FieldInfo>();
		}

		public void Initialize()
		{
		}

		public void Release()
		{
			_namespaces.Clear();
			_shortNamespaces.Clear();
			_factories.Clear();
			_types.Clear();
			_defaults.Clear();
		}

		/// <summary>
		/// Type names in data may leave out this namespace; with shortnames, types in it are also
		/// written that way.
		/// </summary>
		public void AddImplicitNamespace(string ns, bool shortnames)
		{
			if (!_namespaces.Contains(ns))
			{
				_namespaces.Add(ns);
			}
			if (shortnames)
			{
				_shortNamespaces.Add(ns);
			}
		}

		/// <summary>
		/// Objects of exactly this type are made by the factory instead of their constructor.
		/// </summary>
		public void RegisterFactory(Type type, Func<object> factory)
		{
			_factories[type] = factory;
			_defaults.Remove(type);
		}

		//--------------------------------------------------------------
		public object Serialize(object value, bool includeinfo = true, bool compression = true)
		{
			return Write(value, typeof(object), includeinfo, compression);
		}

		public object Deserialize(object data)
		{
			return Read(data, typeof(object), "data");
		}

		public object Deserialize(object data, Type type)
		{
			return Read(data, type, type.Name);
		}

		public T Deserialize<T>(object data)
		{
			object value = Read(data, typeof(T), typeof(T).Name);
			return value == null ? default(T) : (T)value;
		}

		/// <summary>
		/// Deep copy through the tree form.
		/// </summary>
		public T Clone<T>(T value)
		{
			return Deserialize<T>(Write(value, typeof(T), true, false));
		}

		//--------------------------------------------------------------
		private object Write(object value, Type declared, bool info, bool compress)
		{
			if (value == null || value is string || value is bool)
			{
				return value;
			}
			Type type = value.GetType();
			if (type.IsEnum || (type.IsPrimitive && !(value is char)) || value is decimal)
			{
				// A float goes through its shortest text, so 0.1f is stored as 0.1.
				return value is float f
					? double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
					: Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			if (value is char)
			{
				return value.ToString();
			}
			if (value is IDictionary dictionary)
			{
				Type valuetype = GetGenericArgs(type, typeof(IDictionary<,>))?[1] ?? typeof(object);
				var table = new Hashtable();
				foreach (DictionaryEntry entry in dictionary)
				{
					table[KeyToString(entry.Key)] = Write(entry.Value, valuetype, info, compress);
				}
				return table;
			}
			if (value is IEnumerable enumerable)
			{
				Type itemtype = type.IsArray ? type.GetElementType() : GetGenericArgs(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
				var list = new ArrayList();
				foreach (object item in enumerable)
				{
					list.Add(Write(item, itemtype, info, compress));
				}
				return list;
			}
			return WriteObject(value, type, declared, info, compress);
		}

		private Hashtable WriteObject(object value, Type type, Type declared, bool info, bool compress)
		{
			var table = new Hashtable();
			if (info && type != (Nullable.GetUnderlyingType(declared) ?? declared))
			{
				table[TYPE_KEY] = TypeName(type);
			}
			object defaults = compress ? GetDefault(type) : null;
			DataFields fields = GetFields(type);
			foreach (FieldInfo field in fields.list)
			{
				object fieldvalue = field.GetValue(value);
				if (defaults != null && !fields.required.Contains(field) && IsSame(fieldvalue, field.GetValue(defaults)))
				{
					continue;
				}
				table[field.Name] = Write(fieldvalue, field.FieldType, info, compress);
			}
			return table;
		}

		private static bool IsSame(object value, object defaultvalue)
		{
			if (value == null)
			{
				return defaultvalue == null;
			}
			return (value is string || value.GetType().IsValueType) && value.Equals(defaultvalue);
		}

		/// <summary>
		/// A new instance to compare fields with, or null when the type cannot be made without
		/// arguments or its constructor fails; then nothing is left out.
		/// </summary>
		private object GetDefault(Type type)
		{
			if (!_defaults.TryGetValue(type, out object instance))
			{
				try
				{
					instance = CanCreate(type) ? Create(type) : null;
				}
				catch (Exception)
				{
					instance = null;
				}
				_defaults[type] = instance;
			}
			return instance;
		}

		private static string KeyToString(object key)
		{
			if (key is Enum)
			{
				return Convert.ToInt64(key, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
			}
			return Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		private string TypeName(Type type)
		{
			string ns = type.Namespace;
			if (ns != null && _shortNamespaces.Contains(ns))
			{
				return type.FullName.Substring(ns.Length + 1);
			}
			return type.FullName;
		}

		//--------------------------------------------------------------
		private object Read(object data, Type type, string name)
		{
			if (data == null)
			{
				return null;
			}
			if (type == typeof(object))
			{
				return ReadAny(data, name);
			}
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(Hashtable) || type == typeof(ArrayList))
			{
				return type.IsInstanceOfType(data) ? data : Mismatch(data, name);
			}
			if (type.IsEnum)
			{
				if (data is double number)
				{
					return Enum.ToObject(type, Convert.ToInt64(number));
				}
				if (data is string s && Enum.TryParse(type, s, true, out object member))
				{
					return member;
				}
				return Mismatch(data, name);
			}
			if (type == typeof(string))
			{
				return data is string || data is double || data is bool ? Convert.ToString(data, CultureInfo.InvariantCulture) : Mismatch(data, name);
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (data is double || data is string || data is bool)
				{
					try
					{
						return Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
					}
					catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
					{
					}
				}
				return Mismatch(data, name);
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				return data is Hashtable table ? ReadDictionary(table, type, name) : Mismatch(data, name);
			}
			if (typeof(IEnumerable).IsAssignableFrom(type))
			{
				return data is ArrayList list ? ReadCollection(list, type, name) : Mismatch(data, name);
			}
			return data is Hashtable fields ? ReadObject(fields, type, name) : Mismatch(data, name);
		}

		private object Mismatch(object data, string name)
		{
			if (data is ArrayList)
			{
				ErrorOnUnexpectedCollections?.Invoke(name + ": a list where one value belongs");
			}
			else
			{
				ErrorOnSpuriousData?.Invoke(name, data);
			}
			return null;
		}

		/// <summary>
		/// With no type to go by, tables with a type name become objects, and other tables and
		/// lists are kept with their items read the same way.
		/// </summary>
		private object ReadAny(object data, string name)
		{
			if (data is Hashtable table)
			{
				if (table.ContainsKey(TYPE_KEY))
				{
					return ReadObject(table, typeof(object), name);
				}
				var result = new Hashtable();
				foreach (DictionaryEntry entry in table)
				{
					result[entry.Key] = ReadAny(entry.Value, name + "." + entry.Key);
				}
				return result;
			}
			if (data is ArrayList list)
			{
				var result = new ArrayList(list.Count);
				foreach (object item in list)
				{
					result.Add(ReadAny(item, name));
				}
				return result;
			}
			return data;
		}

		private object ReadObject(Hashtable table, Type type, string name)
		{
			if (table[TYPE_KEY] is string typename)
			{
				Type found = ResolveType(typename);
				if (found == null || !type.IsAssignableFrom(found))
				{
					ErrorOnUnknownTypes?.Invoke(name, typename);
					return null;
				}
				type = found;
			}
			if (type.IsAbstract || type.IsInterface || type == typeof(object))
			{
				ErrorOnUnknownTypes?.Invoke(name, "no type name for " + type.Name);
				return null;
			}

			object obj = Create(type);
			DataFields fields = GetFields(type);
			foreach (string key in SortedKeys(table))
			{
				if (key == TYPE_KEY)
				{
					continue;
				}
				object data = table[key];
				if (!fields.byname.TryGetValue(key, out FieldInfo field))
				{
					ErrorOnSpuriousData?.Invoke(type.Name + "." + key, data);
					continue;
				}
				object value = Read(data, field.FieldType, type.Name + "." + key);
				if (value != null || data == null)
				{
					field.SetValue(obj, value);
				}
			}
			foreach (FieldInfo field in fields.required)
			{
				if (!table.ContainsKey(field.Name))
				{
					ErrorOnUnexpectedCollections?.Invoke(type.Name + "." + field.Name + ": required exactly once, but missing");
				}
			}
			return obj;
		}

		private object ReadDictionary(Hashtable table, Type type, string name)
		{
			Type[] args = GetGenericArgs(type, typeof(IDictionary<,>));
			Type keytype = args?[0] ?? typeof(string);
			Type valuetype = args?[1] ?? typeof(object);
			var dictionary = (IDictionary)Create(type);
			foreach (string key in SortedKeys(table))
			{
				object typedkey = keytype == typeof(string) ? key : Read(key, keytype, name + "." + key);
				object value = Read(table[key], valuetype, name + "." + key);
				if (typedkey == null || (value == null && valuetype.IsValueType && Nullable.GetUnderlyingType(valuetype) == null))
				{
					continue;
				}
				dictionary[typedkey] = value;
			}
			return dictionary;
		}

		private object ReadCollection(ArrayList list, Type type, string name)
		{
			Type itemtype = type.IsArray ? type.GetElementType() : GetGenericArgs(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
			var items = new List<object>(list.Count);
			foreach (object data in list)
			{
				object item = Read(data, itemtype, name);
				if (item != null || !itemtype.IsValueType)
				{
					items.Add(item);
				}
			}
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(itemtype, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(items[i], i);
				}
				return array;
			}
			object collection = Create(type);
			if (collection is IList ilist)
			{
				items.ForEach(item => ilist.Add(item));
				return collection;
			}
			MethodInfo add = type.GetMethod("Add", new[] { itemtype });
			if (add == null)
			{
				return Mismatch(list, name);
			}
			items.ForEach(item => add.Invoke(collection, new[] { item }));
			return collection;
		}

		//--------------------------------------------------------------
		private Type ResolveType(string name)
		{
			if (_types.TryGetValue(name, out Type type))
			{
				return type;
			}
			type = FindType(name);
			for (int i = 0; type == null && i < _namespaces.Count; i++)
			{
				type = FindType(_namespaces[i] + "." + name);
			}
			if (type != null)
			{
				_types[name] = type;
			}
			return type;
		}

		private static Type FindType(string fullname)
		{
			Type type = Type.GetType(fullname);
			if (type != null)
			{
				return type;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullname);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		private static bool CanCreate(Type type)
		{
			return type.IsValueType || (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
		}

		/// <summary>
		/// The registered factory, else the constructor without arguments (also a non-public one),
		/// else an object with all fields zero.
		/// </summary>
		private object Create(Type type)
		{
			if (_factories.TryGetValue(type, out Func<object> factory))
			{
				return factory();
			}
			if (CanCreate(type))
			{
				return Activator.CreateInstance(type, true);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		private DataFields GetFields(Type type)
		{
			if (_fields.TryGetValue(type, out DataFields fields))
			{
				return fields;
			}
			fields = new DataFields();
			var levels = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				levels.Insert(0, t);
			}
			foreach (Type level in levels)
			{
				var declared = level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(field => (field.IsPublic || field.IsDefined(typeof(DataMemberAttribute))) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
					.OrderBy(field => field.GetCustomAttribute<DataMemberAttribute>()?.Order ?? -1)
					.ThenBy(field => field.MetadataToken);
				foreach (FieldInfo field in declared)
				{
					fields.list.Add(field);
					fields.byname[field.Name] = field;
					if (field.IsDefined(typeof(ExactOneRequiredAttribute)))
					{
						fields.required.Add(field);
					}
				}
			}
			_fields[type] = fields;
			return fields;
		}

		private static Type[] GetGenericArgs(Type type, Type generic)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == generic)
			{
				return type.GetGenericArguments();
			}
			Type found = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == generic);
			return found?.GetGenericArguments();
		}

		private static List<string> SortedKeys(Hashtable table)
		{
			var keys = new List<string>(table.Count);
			foreach (object key in table.Keys)
			{
				keys.Add(key as string ?? Convert.ToString(key, CultureInfo.InvariantCulture));
			}
			keys.Sort(string.CompareOrdinal);
			return keys;
		}
	}
}
