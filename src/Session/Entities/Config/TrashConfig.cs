using System;
using  Game.Session.Entities.Components;
using System.Collections.Generic;

namespace Game.Session.Entities.Config {
	public class TrashConfig:BaseConfig {
		public override Type GetComponentType()
		{
			return typeof(TrashComponent);
		}

        public List<string> animations;

        public string locname;
        /// <summary>
        /// Defaults to one hour.
        /// </summary>
        public float removehours = 1;
	}
}
