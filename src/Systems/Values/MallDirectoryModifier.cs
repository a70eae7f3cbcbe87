/*
 * Scales and shifts a value when any enabled unit carrying the tag, "mall-directory" by default,
 * sits on the same grid row as the position. An entity is resolved to its own grid position and
 * config, so entity and location callers share one path.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class MallDirectoryModifier : ISmartValueModifier, ILocationBasedModifier, ISatisfactionModifier
    {
        public float delta;
        public float multiplier = 1.0f;
        public string tag = "mall-directory";
        public float Apply(float baseValue, Entity e)
        {
            return Apply(baseValue, e.components.placement.GetGridPosition(), e.config);
        }

        public float Apply(float baseValue, GridPos pos, EntityTemplate template)
        {
            bool active = IsActive(pos);
            if (active) {
                // For example, base 10 with multiplier 1.5 and delta 2 gives 17.
                return baseValue * multiplier + delta;
            }
            return baseValue;
        }

        private bool IsActive(GridPos pos)
        {
            var dirs = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tag);
            // A null cached list means no tagged units exist, so the modifier stays inactive.
            if (dirs != null)
            {
                foreach(var dir in dirs)
                {
                    // Only the row is compared, so a directory anywhere on the floor counts;
                    // disabled directories are skipped.
                    if(dir.data.placement.gridpos.y == pos.y && dir.enabled)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonMallDirectory;
        }
    }
}
