using Game.Session.Entities.Components;
using System;

namespace Game.Session.Entities.Config
{
    public class ReservationsConfig : BaseConfig
    {
        public override Type GetComponentType()
        {
            return typeof(ReservationsComponent);
        }
    }
}
