/*
 * Reflection-based helpers save and load every ISaveLoadProvider member of an object through a
 * Hashtable keyed by member name, pull single typed values out of such a table, and choose the
 * next autosave slot. SaveMembersByName and LoadMembersByName both walk the members through
 * ForEachOfType, so the keys written on save are the same names looked up on load. The autosave
 * slot is the first of three localized slot names with no save on disk, or else the slot whose
 * file was written longest ago.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Game.Util;
using MideTra.SION;

// This file is used to encapsulate cross-cutting concerns related to
// the serialization and deserialization of SaveFile data structures.

namespace Game.Services
{
    /// Utilities for Save/Load system.
    ///
    /// Define utility (static) functions that access internals of
    /// classes in game code, allowing the game's load/save functionality
    /// to be factored into one file.

    public static class SaveLoadUtils
    {
        /// <summary>
        /// A structure-independent way to get fields matching the parameterized type
        /// from a class instance
        /// </summary>
        public static void ForEachOfType<T>(object obj, Action<MemberInfo, T> proc) where T : class
        {
            // TypeUtils picks the members of obj selected by type T; their values are read and
            // cast one by one below.
            List<MemberInfo> members = MideTra.Serializer.TypeUtils.GetMembersByType<T>(obj);

            foreach (MemberInfo member in members)
            {
                T provider = MideTra.Serializer.TypeUtils.GetValue(member, obj) as T;
                // The "as T" cast turns a null value or one of another type into null, so proc is
                // never called with null.
                if (provider != null)
                {
                    proc(member, provider);
                }
            }
        }        

        /// <summary>
        /// save all ISaveLoadProviders in a class instance, into a Hashtable
        /// member name -> serialized Systems.Collections.Hashtable
        /// </summary>
        public static Hashtable SaveMembersByName(object obj)
        {
            Hashtable results = new Hashtable();
            
            ForEachOfType<ISaveLoadProvider>(obj, (member, provider) =>
            {
                var data = provider.Save();
                results[member.Name] = data;
            });

            return results;
        }

        /// <summary>
        /// load all ISaveLoadProviders from a Hashtable of providerName -> serializedData
        /// into members by the same name in an object
        /// </summary>
        public static void LoadMembersByName(object obj, Hashtable data)
        {
            ForEachOfType<ISaveLoadProvider>(obj, (member, provider) =>
            {
                // A table without a member's key, or with a non-Hashtable value under it, leaves
                // that member's state as it was.
                if (data.ContainsKey(member.Name))
                {
                    Hashtable state = data[member.Name] as Hashtable;
                    if (state != null)
                    {
                        provider.Load(state);
                    }
                }
            });
        }

        /// <summary>
        /// pull a single value of type T out of a Hashtable with a given key, then pass it to
        /// a proc for further processing
        /// </summary>
        public static void DeserializeSingleKey<T>(this Hashtable data, string key, Action<T> proc)
        {
            if (data.ContainsKey(key))
            {
                // The raw value goes through the game serializer as type T; if the result is not a
                // T (for example null), proc is not called.
                var rawTopLevelValue = Game.serv.serializer.Deserialize(data[key], typeof(T));
                if (rawTopLevelValue is T possibleValue)
                {
                    proc(possibleValue);
                }
            }
        }

        /// autosaves

        private static List<string> GetAutosaveFileNames()
        {
            // A localized base name N yields the slot ids "N 1", "N 2" and "N 3", which are also
            // the save file names without extension.
            var id = Loc.Get("hud.autosave.filename");
            List<string> names = new List<string>();
            names.Add(id + " 1");
            names.Add(id + " 2");
            names.Add(id + " 3");
            return names;
        }

        private static string FindFreeAutosaveIdOrNull(List<string> ids)
        {
            // Slots are checked in order, so the lowest-numbered free slot wins.
            foreach (var id in ids)
            {
                if (!Game.serv.saveload.GameExists(id))
                {
                    return id;
                }
            }
            return null;
        }

        public static string FindNextAutosave()
        {
            try
            {
                var ids = GetAutosaveFileNames();

                var freeAutosaveIdOrNull = FindFreeAutosaveIdOrNull(ids);
                // When every slot exists, save files are sorted oldest first by write time and
                // only the three slot names are kept, so other saves are never chosen; a null list
                // from GetSaveFiles throws inside the LINQ and ends in the catch below.
                if (freeAutosaveIdOrNull is not null)
                {
                    return freeAutosaveIdOrNull;
                }

                // All the autosave slots are taken.  Find the oldest autosave.
                return Game.serv.saveload.GetSaveFiles()
                    .OrderBy(fileInfo => fileInfo.LastWriteTime)
                    .Select(fileInfo => Path.GetFileNameWithoutExtension(fileInfo.Name))
                    .Where(id => ids.Contains(id))
                    .FirstOrDefault();        
            }
            catch (Exception e)
            {
                // Any failure, from localization or the disk, is logged and turned into null, so
                // callers must treat null as "no slot found".
                Logger.Error($"Find next autosave exception: {e.Message}");
                return null;
            }
        }

    }
}
