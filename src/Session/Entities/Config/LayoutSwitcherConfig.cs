using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class LayoutSwitcherConfig : BaseConfig
    {
        public LayoutSelector selector;

        public override Type GetComponentType()
        {
            return typeof(LayoutSwitcherComponent);
        }
    }
}
