/*
 * Holds data loaded from mods: entities, text, move-in data, and layouts by name; only layouts
 * starts out as an empty dictionary, the others stay null until assigned.
 */
using Game.Services.Settings;
using System.Collections;
using System.Collections.Generic;

namespace Game.Services
{
    public class ModSettings
    {
        public System.Collections.ArrayList entities;
        public Dictionary<string, LayoutDefinition> layouts = new Dictionary<string, LayoutDefinition>();
        public Hashtable text;
        public MoveInsDefinition movein;
    }
}
