using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Systems.Values;
using MideTra.Math;
using System;

namespace Game.Session.Entities.Config
{
    public class ServiceRevs : RandomRange
    {
        public SmartValueList mods;

        /// <summary>
        /// Draws a base revenue from the range, then runs it through the modifiers when there are
        /// any.
        /// </summary>
        public Money Generate(IRandom rng, Entity e)
        {
            float baseRev = rng.Generate(this);
            float rev = mods == null ? baseRev : mods.Apply(baseRev, e);
            // The float result is cast to Money.
            return (Money)rev;
        }

    }

    public class ServiceConfig : BaseConfig
    {
        public ScoringType          servicetype;
        public ServiceRevs          servicerevs;
        public string               servicecat;
        /// <summary>
        /// Seats and line each default to 5.
        /// </summary>
        public int                  seatcapacity                            = 5;
        public int                  linecapacity                            = 5;
        public float                servicehours                            = 1;

        public override Type GetComponentType()
        {
            return typeof(ServiceComponent);
        }
    }
}
