using System.Collections.Generic;
using System.Linq.Expressions;

namespace Game.Util
{
  public static class DictionaryUtil
  {
    /// <summary>
    /// A multi-map add utility method for associations of keys with multiple values. If the value exists already, do not add it again
    /// </summary>
    public static void Add<T, U>(Dictionary<T, HashSet<U>> dict, T key, U value)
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
  }
}
