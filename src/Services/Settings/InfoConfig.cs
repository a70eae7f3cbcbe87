/*
 * Two info-panel modules that register themselves on an InfoConfig. Each module's
 * ApplyToInfoConfig puts the module in its own slot, hotelRoomInfo or epilogue, and replaces
 * whatever that slot held before.
 */
using Game.Session.Entities.Config;
using MideTra.Math;
using MideTra.Services;

namespace Game.Services.Settings
{
    public class ModuleHotelRoomInfo : InfoModule
    {
        public ModuleHotelRoomInfo()
        {

        }

        public override void ApplyToInfoConfig(global::Game.Services.Settings.InfoConfig config)
        {
            // The config keeps a reference to this same object, so later changes to the module's
            // fields show through config.hotelRoomInfo.
            config.hotelRoomInfo = this;
        }
    }

    public class ModuleEpilogue : InfoModule
    {
        public bool utilityprovided;
        public bool breakagetext;
        public bool mayberenovate;
        public bool adabutton;
        public bool evictbutton;
        public bool relocatebutton;

        public ModuleEpilogue()
        {

        }

        public override void ApplyToInfoConfig(global::Game.Services.Settings.InfoConfig config)
        {
            // Like the hotel room module, this stores a reference, so the config sees the module's
            // current flag values.
            config.epilogue = this;
        }
    }
}
