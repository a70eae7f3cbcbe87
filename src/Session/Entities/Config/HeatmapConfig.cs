using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Util;

namespace Game.Session.Entities.Config
{
    public class HeatmapConfigEntry
    {
        public HeatmapType type;
        public float value;
        public float reduce;
    }

    public class HeatmapConfig : BaseConfig
    {
        public List<HeatmapConfigEntry> produces                = new List<HeatmapConfigEntry>();
        public List<HeatmapConfigEntry> desires                 = new List<HeatmapConfigEntry>();
        public List<HeatmapType>        special                 = new List<HeatmapType>();

        /// <summary>
        /// Indexed by the HeatmapType integer value; slots the config leaves out hold null.
        /// </summary>
        private List<HeatmapConfigEntry> _prodcache; // might not have entries for all heatmap types
        private List<HeatmapConfigEntry> _desirecache; // might not have entries for all heatmap types

        public override Type GetComponentType()
        {
            return typeof(HeatmapComponent);
        }

        /// <summary>
        /// Built lazily on first use; later edits to produces are not seen by the cache.
        /// </summary>
        public HeatmapConfigEntry FindProductionByType(HeatmapType type)
        {
            if (_prodcache == null)
            {
                _prodcache = MakeCache(produces);
            }
            // Returns null when this type is not produced.
            return _prodcache[(int)type];
        }

        public HeatmapConfigEntry FindDesireByType(HeatmapType type)
        {
            if (_desirecache == null)
            {
                _desirecache = MakeCache(desires);
            }
            return _desirecache[(int)type];
        }

        private List<HeatmapConfigEntry> MakeCache(List<HeatmapConfigEntry> source)
        {
            // Sized for 15 heatmap types; an enum value of 15 or more would index out of range.
            var by_heatmap_type = ListUtil.MakeFilled<HeatmapConfigEntry>(15, null);
            foreach (var hmc in source)
            {
                int index = (int)hmc.type;
                // A later entry of the same type overwrites an earlier one.
                by_heatmap_type[index] = hmc;
            }
            return by_heatmap_type;
        }

    }

}
