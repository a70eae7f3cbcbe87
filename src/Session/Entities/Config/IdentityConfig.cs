using Game.Session.Entities.Components;
using System;

namespace Game.Session.Entities.Config
{
    public class IdentityConfig : BaseConfig
    {
        public string template;
        public string parent;
        public bool transient;
        public string modid;

        /// <summary>
        /// Any non-null modid counts as a mod template.
        /// </summary>
        public bool IsModTemplate
        {
            get { return modid != null; }
        }

        public override Type GetComponentType()
        {
            return typeof(IdentityComponent);
        }
    }

}
