/*
 * None is the last member, at 2, not the zero default. An unset field therefore reads as Default.
 */
using UnityEngine;

namespace Game.Services.Settings
{
    /// <summary>
    /// Defines what type of update to perform when changing the opacity/intensity level of a heatmap
    /// </summary>
    public enum HeatmapSettingsUpdateType
    {
        Default,
        Special,
        None
    }
}
