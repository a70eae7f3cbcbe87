using System;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
	public class VfxConfig:BaseConfig {
        /// <summary>
        /// Offsets default to zero.
        /// </summary>
        public float dx = 0;
        public float dy = 0;
		public override Type GetComponentType() {
			return typeof(VfxComponent);
		}
	}
}
