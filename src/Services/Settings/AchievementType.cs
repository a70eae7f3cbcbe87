/*
 * Groups achievements by what they track, from daily play to hotel events. The members have
 * implicit values 0 through 18.
 */
namespace Game.Services.Settings
{
    public enum AchievementType
    {
        None,
        Daily,
        Ratings,
        BoardStats,
        Buzz,
        Contracts,
        Consultants,
        GoldMedals,
        Loans,
        Renovate,
        Mods,
        CountEachTemplate,
        CountTagged,
        SpecialWallpaper,
        SpecialTutorials,
        SpecialAda,
        HotelCheckin,
        HotelCheckout,
        HotelEvent
    }
}
