using Game.Session.Entities.Components;
using System;
using System.Collections.Generic;

namespace Game.Session.Entities.Config
{
    public class NotifConfig : BaseConfig
    {
        public List<NotifType> inhibitnotifs;

        public override Type GetComponentType()
        {
            return typeof(NotifComponent);
        }

        /// <summary>
        /// A null list inhibits nothing.
        /// </summary>
        public bool IsInhibited(NotifType type)
        {
            return inhibitnotifs != null && inhibitnotifs.Contains(type);
        }
    }

}
