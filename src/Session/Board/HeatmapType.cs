/*
 * Lists every heatmap kind, each with an implicit value counting up from 0.
 */
namespace Game.Session.Board
{
    /// <summary>
    /// Defines what type of heatmap this is, used when switching which data buffer the
    /// isometric shader uses to decorate tiles.
    /// </summary>
    public enum HeatmapType
    {
        floorHeatmap,
        elevatorHeatmap,
        trafficHeatmap,
        trafficTodayHeatmap,
        satisfactionHeatmap,
        profitabilityHeatmap,
        uglinessHeatmap,
        prettinessHeatmap,
        aestheticsHeatmap,
        noiseHeatmap,
        smellHeatmap,
        grimeHeatmap,
        trashHeatmap,
        hotelOccHeatmap,    // Hotel occupancy
        hotelCleanHeatmap,  // Hotel cleanliness
        /// <summary>
        /// DISABLED is last, at 15, which also equals the number of real heatmap kinds before it.
        /// </summary>
        DISABLED
    }
}
