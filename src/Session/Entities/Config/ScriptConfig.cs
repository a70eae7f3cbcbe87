using Game.Session.Entities.Components;
using System;

namespace Game.Session.Entities.Config
{
    public class ScriptConfig : BaseConfig
    {
        public override Type GetComponentType()
        {
            return typeof(ScriptComponent);
        }
    }

}
