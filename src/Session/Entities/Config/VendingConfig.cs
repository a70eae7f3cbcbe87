using Game.Session.Entities.Components;
using System;
using Game.Systems.Values;
using Game.Systems;

namespace Game.Session.Entities.Config {
	public class VendingConfig:BaseConfig {
		/// <summary>
		/// Starts as a default modifier rather than null.
		/// </summary>
		public GameStateModifierConfig maxdistance = new GameStateModifierConfig();
		public override Type GetComponentType()
		{
			return typeof(VendingComponent);
		}
	}
}
