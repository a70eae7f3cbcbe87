using Game.Session.Entities.Components;
using Game.Systems.Values;
using System;

namespace Game.Session.Entities.Config
{
    public class HotelRoomConfig : BaseConfig
    {
        public GameStateModifierConfig cleanhours = new GameStateModifierConfig();

        public override Type GetComponentType()
        {
            return typeof(HotelRoomComponent);
        }
    }
}
