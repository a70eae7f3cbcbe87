using UnityEngine;

namespace Game.Services.Settings
{
    /// <summary>
    /// Represents the levels that a player can purchase through the unlimited 
    /// game mode payment.
    /// </summary>
    public struct UnlimitedModeDef
    {
        /// <summary>
        /// Amount of cash unlocked
        /// </summary>
        public int cash;

        /// <summary>
        /// Amount of star rating unlocked
        /// </summary>
        public int prestige;

        /// <summary>
        /// Amount of buzz unlocked
        /// </summary>
        public int buzz;

        /// <summary>
        /// Amount of influence bars unlocked
        /// </summary>
        public int influence;
    }
}
