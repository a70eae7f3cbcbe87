using Game.Session.Entities.Components;
using System;

namespace Game.Session.Entities.Config
{
    public class OfficeConfig : BaseConfig
    {
        /// <summary>
        /// Stored as a byte, so values range from 0 to 255.
        /// </summary>
        public byte unitclass;

        public override Type GetComponentType()
        {
            return typeof(OfficeComponent);
        }
    }
}
