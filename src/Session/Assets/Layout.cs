/*
 * Chooses which animation pieces a unit draws. LayoutStack keeps a set of active layout states and
 * reports the highest one, comparing LayoutType values as numbers. LayoutManager gathers layout
 * definitions from global settings and from enabled mods. It resolves a layout name to a
 * definition and then picks the list for a requested LayoutType, falling back to other lists when
 * that one is missing.
 */
using System;
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;
using MideTra.Utils;
using MideTra.Math;
using UnityEngine;
using System.Collections;

namespace Game.Session.Assets
{
    /// <summary>
    /// Assists return of the right Layout pieces given a unit status.
    /// </summary>
    internal class LayoutStack
    {
        public const int LAYOUT_COUNT = 6;
        public LayoutType top = LayoutType.None;
        /// <summary>
        /// Indexed by the integer value of LayoutType, so every value must be below LAYOUT_COUNT.
        /// Index 0 starts active, and DeactivateAll never clears it.
        /// </summary>
        public bool[] active = new bool[] {true, false, false, false, false, false};

        public LayoutStack()
        {
        }

        /// <returns>true if top layout changed.</returns>
        public bool Activate(LayoutType layout)
        {
            // top only rises here: activating a state ranked at or below the current top marks it
            // active but returns false.
            active[(int) layout] = true;
            if (layout > top)
            {
                top = layout;
                return true;
            }

            return false;
        }

        /// <returns>true if top layout changed.</returns>
        public bool Deactivate(LayoutType layout)
        {
            // Only removing the top state, or one above it, triggers a rescan. For active indices
            // 0, 1 and 3 with top 3, removing 3 makes FindNewTop return 1, and the method returns
            // true.
            active[(int) layout] = false;
            if (layout >= top)
            {
                LayoutType oldTop = top;
                top = FindNewTop();
                return oldTop != top;
            }

            return false;
        }

        /// <returns>true if top layout changed.</returns>
        public bool DeactivateAll()
        {
            if (top != LayoutType.None)
            {
                // let's keep "None" active, making it impossible to be None without being type None, for debugging.
                for (int i = LAYOUT_COUNT - 1; i > 0; i--)
                {
                    // The loop stops at i = 1, so active[0] keeps its value while every higher
                    // flag is cleared.
                    active[i] = false;
                }

                top = LayoutType.None;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks from the highest index down and returns the first active state, which gives the
        /// highest-ranked one. It returns None when nothing is active.
        /// </summary>
        LayoutType FindNewTop()
        {
            for (int i = LAYOUT_COUNT - 1; i >= 0; i--)
            {
                if (active[i])
                {
                    return (LayoutType) i;
                }
            }

            return LayoutType.None;
        }
    }

    /// <summary>
    /// Loads and caches Layout configuration, and provides the correct Layout for a unit.
    /// </summary>
    public class LayoutManager : BaseManager
    {
        private Dictionary<string, LayoutDefinition> _builtins;
        private Dictionary<string, Dictionary<string, LayoutDefinition>> _modlayouts;

        public LayoutManager()
        {
        }

        /// <summary>
        /// Declaring MaterialManager as a dependency makes it a prerequisite of this manager.
        /// </summary>
        public override List<Type> GetManagerDependencies()
        {
            List<Type> deps = new List<Type>();
            deps.Add(typeof(MaterialManager));
            return deps;
        }

        public override void Initialize(SessionContext ctx)
        {
            base.Initialize(ctx);
            // The built-in dictionary is the global settings object itself, and Release only drops
            // the reference to it.
            _builtins = Game.serv.globals.layouts.layouts;
            _modlayouts = new Dictionary<string, Dictionary<string, LayoutDefinition>>();
            LoadMods();
        }

        public override void Release()
        {
            DictionaryUtil.Clear(_modlayouts);
            _modlayouts = null;
            _builtins = null;
            base.Release();
        }

        private void LoadMods()
        {
            IEnumerable<ModID> allActiveMods = Game.serv.mods.GetEnabledMods();
            // For each enabled mod that has layouts, its definitions are concatenated into a
            // sub-dictionary keyed by the mod's id, which is created on first use.
            foreach (ModID modId in allActiveMods)
            {
                ModSettings modSettings = Game.serv.mods.FindModSettingsOrNull(modId);
                if (modSettings != null && modSettings.layouts != null)
                {
                    Dictionary<string, LayoutDefinition> layouts =
                        _modlayouts.FindOrMakeSubDictionary(modId.id);
                    modSettings.layouts.ConcatInto(layouts);
                }
            }
        }

        private LayoutDefinition GetLayoutDefinition(string name, EntityTemplate config)
        {
            // Built-in names are checked first, so a mod layout with the same name as a built-in
            // one is never returned. Mod layouts are searched only in the mod that owns the
            // template, and null is returned when neither source has the name.
            LayoutDefinition layouts = _builtins.FindOrNull(name);
            if (layouts != null)
            {
                return layouts;
            }

            string modid = config.ident.modid;
            if (modid != null)
            {
                Dictionary<string, LayoutDefinition> modlayouts = _modlayouts.FindOrNull(modid);
                if (modlayouts != null)
                {
                    layouts = modlayouts.FindOrNull(name);
                }
            }

            return layouts;
        }

        public List<AnimationEntry> GetLayoutPieces(string name, LayoutType type, EntityTemplate config)
        {
            LayoutDefinition layouts = GetLayoutDefinition(name, config);
            if (layouts == null)
            {
                return null;
            }

            // A missing open list is only logged, because every fallback below ends at open and
            // then returns null.
            if (layouts.open == null)
            {
                Logger.Error("Missing open layout definition for " + name);
            }

            // None yields no pieces. Broken falls back to closed and then to open, and the other
            // states fall straight back to open. An unexpected value returns open after a warning.
            switch (type)
            {
                case LayoutType.None: return null;
                case LayoutType.Open: return layouts.open;
                case LayoutType.Closed: return layouts.closed ?? layouts.open;
                case LayoutType.Construction: return layouts.construction ?? layouts.open;
                case LayoutType.Broken: return layouts.broken ?? layouts.closed ?? layouts.open;
                case LayoutType.Movein: return layouts.movein ?? layouts.open;
                default:
                    Logger.Warning("Unexpected layout type: " + type);
                    return layouts.open;
            }
        }

        public LayoutDefinition GetLayoutsUnsafeOrNull(string layoutName, EntityTemplate config)
        {
            // A null name returns null without a dictionary lookup.
            return layoutName == null ? null : GetLayoutDefinition(layoutName, config);
        }
    }
}
