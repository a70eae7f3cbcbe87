namespace Game.Session.Board
{
    /// <summary>
    /// Holds one heatmap's kind, its fallback value and its per-cell values. The array is null in a
    /// default instance.
    /// </summary>
    public struct HeatmapData
    {
        public HeatmapType type;
        public float defaultValue;
        public float[] values;
    }
}
