/*
 * Names the material sets used for drawing.
 */
namespace Game.Session.Assets
{
    public enum MaterialName
    {
        /// <summary>
        /// Mod is -1 and sits below NONE at 0, so the default value is NONE. The members after NONE
        /// count up from 1 without gaps, so inserting one renumbers every later member.
        /// </summary>
        Mod = -1,
        NONE = 0,
        HDCom,
        HDRes,
        HDHotels,
        HDEvents,
        HDGrime,
        HDWalls,
        HDDecos,
        HDPeeps,
        HDPeepsRes,
        HDPeepsHotels,
        HDPeepsHotelsVIP,
        HDTwoFloors,
        HDSeasonal,
        HDServices,
        Backdrop,
        BackdropBuildings,
        BackdropBuildingsEP1,
        BackdropBuildingsCP2,
        BackdropBuildingsCP3,
        Sky,
        Preorder,
        CP1,
        CP2,
        CP3,
        CP4
    }
}
