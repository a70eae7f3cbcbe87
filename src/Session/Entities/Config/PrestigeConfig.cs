using Game.Session.Entities.Components;
using Game.Systems.Values;
using System;

namespace Game.Session.Entities.Config
{
    public class PrestigeConfig : BaseConfig
    {
        public SmartValueConfig start       = new SmartValueConfig();
        public SmartValueConfig end         = new SmartValueConfig();
        public SmartValueConfig days        = new SmartValueConfig();
		/// <summary>
		/// These two are not given defaults, so they stay null when the data omits them.
		/// </summary>
		public SmartValueConfig penaltymoveout;
		public SmartValueConfig penaltyeviction;

		public override Type GetComponentType()
        {
            return typeof(PrestigeComponent);
        }
    }
}
