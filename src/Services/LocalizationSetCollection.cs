/*
 * Keeps built-in and mod text as two separate sets for the same default language and answers
 * lookups by trying the built-in set before the mod set. A warning for a missing key is written
 * only when both sets miss and modding logging is on.
 */
using System;

namespace Game.Services
{
    public class LocalizationSetCollection
    {
        public readonly LocalizationSet moddata;
        public readonly LocalizationSet builtins;

        public LocalizationSetCollection(string defaultLang)
        {
            this.builtins = new LocalizationSet(defaultLang);
            this.moddata = new LocalizationSet(defaultLang);
        }

        public void Clear()
        {
            moddata.ClearLanguageData();
            builtins.ClearLanguageData();
        }

        public bool Contains(string key, string lang)
        {
            return builtins.Contains(key, lang) || moddata.Contains(key, lang);
        }
        
        /// <summary>
        /// Built-ins win whenever they have a non-null value, so mod data only supplies keys the
        /// built-ins lack.
        /// </summary>
        public object Find(string key, string lang)
        {
            bool found = false;
            bool missingLog = false;
            
            var value = builtins.Find(key, lang, out found);
            if (value == null) value = moddata.Find(key, lang, out missingLog);
            if (value == null && Game.serv.log.ModdingLogEnabled) Logger.Warning($"Missing localization key {key}");
            return value;
        }
    }
}
