using System;
using Game.Session.Board;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class MarqueeConfig : BaseConfig
    {
        public GridPos size;
        public GridPos offset;
        /// <summary>
        /// Used when no message has been set.
        /// </summary>
        public string defaultmessage            = "marquee-message";

        public override Type GetComponentType()
        {
            return typeof(MarqueeComponent);
        }
    }
}
