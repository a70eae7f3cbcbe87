using System;
using Game.Session.Entities.Components;
using Game.Systems.Requirements;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
    public class EventSpaceConfig : BaseConfig
    {
        public override Type GetComponentType()
        {
            return typeof(EventSpaceComponent);
        }

        public string           crowdimageroot;
        /// <summary>
        /// Defaults to 2 work hours.
        /// </summary>
        public float            setupworkhours          = 2;
    }
}
