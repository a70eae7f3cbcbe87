/*
 * Holds scale constants in feet and meters, plus the minimum floor counts for each building class.
 * Each unit is set separately, so 13 feet and 4 meters per floor do not convert exactly. For
 * example, 40 floors come to 520 feet or 160 meters.
 */
namespace Game.Session.Board
{
    public static class BuildingConstants
    {
        public const int FEET_PER_FLOOR = 13;
        public const int METERS_PER_FLOOR = 4;
        public const int FEET_PER_TILE = 9;
        public const int M_PER_TILE = 3;
        public const int MIN_FLOORS_MIDRISE = 4;
        public const int MIN_FLOORS_HIGHRISE = 12;
        public const int MIN_FLOORS_SKYSCRAPER = 40;
    }
}
