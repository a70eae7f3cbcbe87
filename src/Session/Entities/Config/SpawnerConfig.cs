using Game.Session.Entities.Components;
using Game.Systems.Values;
using System;

namespace Game.Session.Entities.Config
{
	[Serializable]
    public class SpawnerConfig : BaseConfig
    {
        /// <summary>
        /// period defaults to 1.
        /// </summary>
        public float                        offsetx                         = 0.0F;
        public GameStateModifierConfig      spawnprob                       = new GameStateModifierConfig();
        public GameStateModifierConfig      raindelta                       = new GameStateModifierConfig();
        public float                        period                          = 1.0F;
        public GameStateModifierConfig      capacity                        = new GameStateModifierConfig();
        public bool                         freebie;

        public override Type GetComponentType()
        {
            return typeof(SpawnerComponent);
        }
    }
}
