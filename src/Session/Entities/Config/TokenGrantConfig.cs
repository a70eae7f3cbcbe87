using System;
using System.Collections.Generic;
using  Game.Session.Entities.Components;
using Game.Session.Sim;

namespace Game.Session.Entities.Config {
	public class TokenGrantConfig:BaseConfig {
		public override Type GetComponentType() {
			return typeof(TokenGrantComponent);
		}
        /// <summary>
        /// The buzz probabilities default to zero.
        /// </summary>
        public List<SingleTokenGrant> tokengrants;
		public float happybuzzprob = 0;
		public float upsetbuzzprob = 0;
	}
}
