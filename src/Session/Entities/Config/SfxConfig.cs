using Game.Session.Entities.Components;
using System;

namespace Game.Session.Entities.Config
{
    public class SfxConfig : BaseConfig
    {
        public string emitter;

        public override Type GetComponentType()
        {
            return typeof(SfxComponent);
        }
    }
}
