using System.Collections.Generic;
using System.Linq.Expressions;

namespace Game.Util
{
  public static class DictionaryUtil
  {
    /// <summary>
    /// A multi-map add utility method for associations of keys with multiple values. If the value exists already, do not add it again
    /// </summary>
    public static void Add<T, U>(this Dictionary<T, HashSet<U>> dict, T key, U value)
    {
      HashSet<U> set;
      if (!dict.TryGetValue(key, out set))
      {
        set = new HashSet<U>();
        dict[key] = set;
      }
      // HashSet ignores a value already present, so each key holds distinct values.
      set.Add(value);  
    }

    /// <summary>
    /// The list form of the multi-map add: values are appended, so the same value may occur twice.
    /// </summary>
    public static void Add<T, U>(this Dictionary<T, List<U>> dict, T key, U value)
    {
      FindOrMakeSubList(dict, key).Add(value);
    }

    /// <summary>
    /// Takes one value out of the set under key; other values and the set itself stay.
    /// </summary>
    public static void Remove<T, U>(this Dictionary<T, HashSet<U>> dict, T key, U value)
    {
      HashSet<U> set;
      if (dict.TryGetValue(key, out set))
        set.Remove(value);
    }

    public static V FindOrNull<K, V>(this IDictionary<K, V> dict, K key) where V : class
    {
      V value;
      return dict.TryGetValue(key, out value) ? value : null;
    }

    /// <summary>
    /// Looks up a value in a dictionary of dictionaries; null when either key is missing.
    /// </summary>
    public static V FindOrNull<K1, K2, V>(this IDictionary<K1, Dictionary<K2, V>> dict, K1 key1, K2 key2) where V : class
    {
      var inner = FindOrNull(dict, key1);
      return inner == null ? null : FindOrNull(inner, key2);
    }

    public static V FindOrDefault<K, V>(this IDictionary<K, V> dict, K key, V defaultValue = default)
    {
      V value;
      return dict.TryGetValue(key, out value) ? value : defaultValue;
    }

    /// <summary>
    /// Like FindOrDefault, but a missing key also logs the message followed by the key.
    /// </summary>
    public static V FindOrWarn<K, V>(this IDictionary<K, V> dict, K key, string message)
    {
      V value;
      if (dict.TryGetValue(key, out value))
        return value;
      Logger.Warning(message + " " + key);
      return default;
    }

    public static Dictionary<K2, V> FindOrMakeSubDictionary<K1, K2, V>(this Dictionary<K1, Dictionary<K2, V>> dict, K1 key)
    {
      Dictionary<K2, V> inner;
      if (!dict.TryGetValue(key, out inner))
      {
        inner = new Dictionary<K2, V>();
        dict[key] = inner;
      }
      return inner;
    }

    public static List<V> FindOrMakeSubList<K, V>(this Dictionary<K, List<V>> dict, K key)
    {
      List<V> list;
      if (!dict.TryGetValue(key, out list))
      {
        list = new List<V>();
        dict[key] = list;
      }
      return list;
    }

    /// <summary>
    /// Adds amount to the count under key, starting from 0 when the key is missing.
    /// </summary>
    public static void Increment<K>(this Dictionary<K, int> dict, K key, int amount = 1)
    {
      dict[key] = FindOrDefault(dict, key, 0) + amount;
    }

    /// <summary>
    /// Copies every entry of source into target; a key present in both takes the source value.
    /// </summary>
    public static void ConcatInto<K, V>(this Dictionary<K, V> source, Dictionary<K, V> target)
    {
      foreach (var kvp in source)
        target[kvp.Key] = kvp.Value;
    }

    /// <summary>
    /// Empties each value collection, then the dictionary itself.
    /// </summary>
    public static void Clear<K, V>(Dictionary<K, List<V>> dict)
    {
      foreach (var list in dict.Values)
        list.Clear();
      dict.Clear();
    }

    public static void Clear<K, V>(Dictionary<K, HashSet<V>> dict)
    {
      foreach (var set in dict.Values)
        set.Clear();
      dict.Clear();
    }

    public static void Clear<K1, K2, V>(Dictionary<K1, Dictionary<K2, V>> dict)
    {
      foreach (var inner in dict.Values)
        inner.Clear();
      dict.Clear();
    }
  }
}
