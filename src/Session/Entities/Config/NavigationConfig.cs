using System;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Requirements;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
    public class NavigationConfig : BaseConfig
    {
        /// <summary>
        /// Default speed 10 and path cost limit 100.
        /// </summary>
        public float speed = 10;
        public float maxpathcost = 100;

        public override Type GetComponentType()
        {
            return typeof(NavigationComponent);
        }
    }
}
