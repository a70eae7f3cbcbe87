using Game.Session.Entities.Components;
using Game.Session.Scripting;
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
