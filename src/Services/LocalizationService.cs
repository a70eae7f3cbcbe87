/*
 * Gives the display text for text keys. The built-in strings of a language are the SION table in
 * Resources/Localization/<language> (key: "text"); mods add their own tables. A key missing from
 * the current language falls back to English, and a key missing everywhere gives the key itself.
 *
 * A value is a string or a list of strings; with a random source one of the list is picked, else
 * the first. Replacements come in name and value pairs, and each {name} in the text becomes the
 * value. A pattern is a text whose {key} parts are each replaced by a value of that key, e.g.
 * "{name.first} {name.last}".
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MideTra.Math;
using MideTra.Services;
using MideTra.Util;
using UnityEngine;

namespace Game.Services
{
    public class LocalizationService : IService
    {
        public const string DEFAULT_LANGUAGE = "en";

        /// <summary>
        /// Languages whose built-in tables ship with the game.
        /// </summary>
        public static readonly string[] LANGUAGES = { DEFAULT_LANGUAGE };

        private const string TABLES_PATH = "Localization/";

        private static readonly Regex PATTERN_KEY = new Regex(@"\{([^{}]+)\}");

        private LocalizationSetCollection _sets;

        public string language { get; private set; }

        public Listeners OnLanguageChanged;

        public void Initialize()
        {
            OnLanguageChanged = new Listeners();
            _sets = new LocalizationSetCollection(DEFAULT_LANGUAGE);
            LoadBuiltins(DEFAULT_LANGUAGE);

            language = DEFAULT_LANGUAGE;
            var player = Game.serv.saveload.player;
            if (player != null && player.prefs.game.language != null)
            {
                SetLanguage(player.prefs.game.language);
            }

            Loc.instance = this;
        }

        public void Release()
        {
            Loc.instance = null;
            OnLanguageChanged.Clear();
            _sets.Clear();
            _sets = null;
        }

        /// <summary>
        /// Switches to a language and tells the listeners. A language without built-in tables keeps
        /// showing the English text.
        /// </summary>
        public void SetLanguage(string lang)
        {
            if (lang == language)
            {
                return;
            }
            if (!_sets.builtins.HasLanguage(lang))
            {
                LoadBuiltins(lang);
            }
            language = lang;
            OnLanguageChanged.Invoke();
        }

        /// <summary>
        /// Replaces the mods' text. Each mod's text is a table from language to its key-to-value
        /// table.
        /// </summary>
        public void SetModTexts(IEnumerable<Hashtable> texts)
        {
            _sets.moddata.ClearLanguageData();
            foreach (var text in texts)
            {
                foreach (DictionaryEntry entry in text)
                {
                    var entries = entry.Value as Hashtable;
                    if (entries != null)
                    {
                        _sets.moddata.AddLanguageData(entry.Key.ToString(), entries);
                    }
                }
            }
        }

        public bool HasKey(string key)
        {
            return _sets.Contains(key, language);
        }

        public string GetValue(string key)
        {
            return GetValue(key, null, null);
        }

        public string GetValue(string key, IRandom rng)
        {
            return GetValue(key, rng, null);
        }

        public string GetValue(string key, params object[] replacements)
        {
            return GetValue(key, null, replacements);
        }

        public string GetValue(string key, IRandom rng, params object[] replacements)
        {
            object value = (key == null) ? null : _sets.Find(key, language);
            string text;
            if (value == null)
            {
                text = key;
            }
            else if (value is ArrayList list)
            {
                text = (list.Count == 0) ? string.Empty
                    : list[(rng == null) ? 0 : (int)(rng.Generate() % (uint)list.Count)].ToString();
            }
            else
            {
                text = value.ToString();
            }

            if (replacements != null && text != null)
            {
                // Pairs: an odd trailing name has no value and is left alone.
                for (int i = 0; i + 1 < replacements.Length; i += 2)
                {
                    text = text.Replace("{" + replacements[i] + "}", replacements[i + 1]?.ToString());
                }
            }
            return text;
        }

        public string GetPattern(string key, IRandom rng)
        {
            string pattern = GetValue(key, rng);
            return (pattern == null) ? null : PATTERN_KEY.Replace(pattern, match => GetValue(match.Groups[1].Value, rng));
        }

        private void LoadBuiltins(string lang)
        {
            var asset = Resources.Load(TABLES_PATH + lang) as TextAsset;
            var table = (asset == null) ? null : MideTra.SION.SION.Parse(asset.text) as Hashtable;
            if (table == null)
            {
                Logger.Error("Missing text table for language " + lang);
                return;
            }
            _sets.builtins.AddLanguageData(lang, table);
        }
    }
}
