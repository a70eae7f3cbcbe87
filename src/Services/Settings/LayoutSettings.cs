/*
 * Settings data for room layouts: the animation lists for each unit state, the anchor points where
 * workers, service staff, visitors, residents and patrons are placed, and floor-type overrides for
 * rectangular areas of a unit. Every anchor struct turns its offsets into a WorldPos through
 * LayoutDefinition.MakeWorldPos. That method can shift the horizontal coordinate by a random
 * amount from a supplied source. LayoutSettings maps layout names to definitions, and layouts are
 * looked up by those names.
 */
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Services.Settings
{
    public class FloorTypeOverride
    {
        public FloorType type;
        public GridPos start = new GridPos(0, 0);
        public GridPos size = new GridPos(0, 0);

        public FloorTypeOverride()
        {

        }

        /// <summary>
        /// Tests a half-open rectangle placed relative to unitroot: start is inclusive and start
        /// plus size is exclusive. For unitroot (10,2), start (1,0) and size (2,1), only (11,2) and
        /// (12,2) are inside, and a zero size matches nothing.
        /// </summary>
        public bool IsInside(GridPos unitroot, GridPos pos)
        {
            GridPos a = unitroot.Add(start);
            GridPos b = a.Add(size);
            return pos.x >= a.x && pos.y >= a.y && pos.x < b.x && pos.y < b.y;
        }
    }

    public class FloorTypeOverrideDefs : List<FloorTypeOverride>
    {
        public FloorTypeOverrideDefs()
        {

        }

        /// <summary>
        /// Scans in list order and returns the first override that contains pos, so when rectangles
        /// overlap the earlier entry wins; returns null when none match.
        /// </summary>
        public FloorTypeOverride FindOverrideByPosition(GridPos unitroot, GridPos pos)
        {
            for (int i = 0, n = this.Count; i < n; i++)
            {
                FloorTypeOverride def = this[i];
                if (def.IsInside(unitroot, pos))
                {
                    return def;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// GetPos with no rng, or with plusorminus 0, returns exactly (dx, dy); the same rule holds for
    /// the other anchor structs below.
    /// </summary>
    public struct AnchorWorkstationDef
    {
        public float dx;
        public float dy;
        public float plusorminus;
        public PeepAnim anim;

        public WorldPos GetPos(IRandom rng = null)
        {
            return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng);
        }
    }

    public struct AnchorServiceDef
    {
        public float dx;
        public float dy;
        public float plusorminus;
        public PeepAnim anim;
        public global::Game.Session.Sim.SupportTaskType tasktype;

        public WorldPos GetPos(IRandom rng = null)
        {
            return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng);
        }
    }

    public struct AnchorVisitorDef
    {
        public float dx;
        public float dy;
        public float plusorminus;

        public WorldPos GetPos(IRandom rng = null)
        {
            return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng);
        }
    }

    public struct AnchorReservedDef
    {
        public float dx;
        public float dy;
        public float plusorminus;
        public string animm;
        public string animf;
        public bool adultonly;
        public bool childonly;
        public bool sleep;

        public WorldPos GetPos(IRandom rng = null)
        {
            return LayoutDefinition.MakeWorldPos(dx, dy, plusorminus, rng);
        }
    }

    public class LayoutDefinition
    {
        public List<AnimationEntry> construction;
        public List<AnimationEntry> open;
        public List<AnimationEntry> closed; // fallback to open if missing
        public List<AnimationEntry> broken; // fallback to closed, or to open if closed also missing
        public List<AnimationEntry> movein; // if missing, fallback to open
        public List<AnchorWorkstationDef> workstations;
        public List<AnchorServiceDef> serviceanchors;
        public List<AnchorVisitorDef> visitoranchors;
        public List<AnchorReservedDef> residentanchors;
        public List<AnchorReservedDef> patronanchors;

        public LayoutDefinition()
        {
        }

        /// <summary>
        /// Only x is jittered and y is always kept. For x = 2 and plusorminus = 0.5, the offset
        /// comes from rng.Generate(-0.5, 0.5), which places x around 1.5 to 2.5. With a null rng or
        /// a zero range, no random value is drawn at all.
        /// </summary>
        internal static WorldPos MakeWorldPos(float x, float y, float plusorminus, IRandom rng)
        {
            float randomOffset = (plusorminus != 0 && rng != null)
                ? rng.Generate(-plusorminus, plusorminus)
                : 0;
            return new WorldPos(x + randomOffset, y);
        }
    }

    public class LayoutSettings
    {
        /// <summary>
        /// Keyed by layout name; LayoutManager reads this dictionary as its built-in set before it
        /// looks at mod layouts.
        /// </summary>
        public Dictionary<string, LayoutDefinition> layouts = new Dictionary<string, LayoutDefinition>();

        public LayoutSettings()
        {
        }
    }
}
