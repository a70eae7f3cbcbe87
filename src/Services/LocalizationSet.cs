/*
 * One source of display text (the built-in tables or the mods' tables), kept per language as
 * key-to-value tables. A lookup tries the asked language and then the default language. A value is
 * a string, or a list of strings to choose from.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.Services
{
    public class LocalizationSet
    {
        private readonly string _defaultLang;
        private readonly Dictionary<string, Hashtable> _languages = new Dictionary<string, Hashtable>();

        public LocalizationSet(string defaultLang)
        {
            _defaultLang = defaultLang;
        }

        public bool HasLanguage(string lang)
        {
            return _languages.ContainsKey(lang);
        }

        /// <summary>
        /// Adds the entries to the language's table; an entry already there is replaced.
        /// </summary>
        public void AddLanguageData(string lang, Hashtable entries)
        {
            Hashtable table;
            if (!_languages.TryGetValue(lang, out table))
            {
                table = new Hashtable();
                _languages.Add(lang, table);
            }
            foreach (DictionaryEntry entry in entries)
            {
                table[entry.Key] = entry.Value;
            }
        }

        public void ClearLanguageData()
        {
            _languages.Clear();
        }

        public bool Contains(string key, string lang)
        {
            bool found;
            Find(key, lang, out found);
            return found;
        }

        /// <summary>
        /// Null, with found false, when neither the language nor the default language has the key.
        /// </summary>
        public object Find(string key, string lang, out bool found)
        {
            Hashtable table;
            if (_languages.TryGetValue(lang, out table) && table.ContainsKey(key))
            {
                found = true;
                return table[key];
            }
            if (lang != _defaultLang && _languages.TryGetValue(_defaultLang, out table) && table.ContainsKey(key))
            {
                found = true;
                return table[key];
            }
            found = false;
            return null;
        }
    }
}
