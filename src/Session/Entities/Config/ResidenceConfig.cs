using Game.Session.Entities.Components;
using Game.Systems.Requirements;
using System;
using System.Collections.Generic;

namespace Game.Session.Entities.Config
{
    public class ResidenceConfig : BaseConfig
    {
        public override Type GetComponentType()
        {
            return typeof(ResidenceComponent);
        }

        public GameStateRequirements        moveinvisreqs;
        public List<string>                 kidlayouts                        = new List<string>();
    }
}
