using Game.Session.Entities.Config;
using Game.Systems;
using Game.Systems.Values;
using Game.Util;

namespace Game.Session.Entities.Components
{
    public class PrestigeComponent : BaseComponent
    {
        public PrestigeConfig config { get { return _baseConfig as PrestigeConfig; } }

        /// <summary>
        /// This just returns the value, it doesn't change the stored value.
        /// </summary>
        public float FindCurrentPrestige()
        {
            float raw = 0;
            float start = config.start.Evaluate(_entity);
            float end = config.end.Evaluate(_entity);

            float days = config.days.Evaluate(_entity);
            // Differing start and end need a day count; without one the value stays at start.
            if (start != end && days == 0)
            {
                Logger.Warning("Prestige config for " + _entity.GetUniqueName() + " has start and end values, it also needs to specify days");
            }

            // Age ratio clamped to [0, 1], e.g. 15 days old with days 30 gives halfway between
            // start and end.
            if (days != 0 && _entity.data.unit != null)
            {
                float dayTs = _entity.data.unit.GetUnitAgeInDays();
                raw = MathUtil.Clamp(dayTs / days, 0, 1);
            }
            // else we have no time specified (because it's a building and should always be 100%)
            // or this is a unit created via debug or save migration that doesn't have an age
            // in either of these cases we just assume we're at the end of the time
            else if (days != 0)
            {
                raw = 1;
            }

            float prest = MathUtil.Interpolate(raw, start, end);
            return prest;
        }

        public float FindMoveOutPenalty(bool wasEvicted)
        {
            SmartValueConfig penalty = wasEvicted ? config.penaltyeviction : config.penaltymoveout;
            // A missing penalty config means no penalty.
            return (penalty == null) ? 0 : penalty.Evaluate(_entity);
        }

        public void ApplyMoveOutPenalty(bool wasEvicted)
        {
            float prestigePenalty = FindMoveOutPenalty(wasEvicted);
            // Zero penalties skip the prestige system call.
            if (prestigePenalty != 0)
            {
                Game.ctx.sim.prestige.ApplyPrestigePenalty(prestigePenalty);
            }
        }
    }
}
