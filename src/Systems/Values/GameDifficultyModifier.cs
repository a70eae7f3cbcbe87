/*
 * Scales and shifts a value according to the scenario's startup difficulty. Easy and Hard use
 * their own multiplier and delta, Harder blends between neutral and hard values, and any other
 * difficulty leaves the base unchanged.
 */
using Game.Services.Settings;
using Game.Util;

namespace Game.Systems.Values
{
    public class GameDifficultyModifier : AbstractGameStateModifier
    {
        public float easymultiplier = 1f;
        public float hardmultiplier = 1f;
        public float easydelta = 0f;
        public float harddelta = 0f;

        public override float Apply(float baseValue)
        {
            bool active = false;
            float multiplier = 1f;
            float delta = 0f;
            StartupSettings.Difficulty difficulty = Game.ctx.scenario.startup.difficulty;
            // Multiplier and delta start at the neutral values 1 and 0, which are the starting
            // points for the Harder blend.
            switch (difficulty)
            {
                case StartupSettings.Difficulty.Easy:
                    multiplier = easymultiplier;
                    delta = easydelta;
                    active = true;
                    break;
                case StartupSettings.Difficulty.Harder:
                    // The blend fraction p comes from the difficulty's integer value measured
                    // against the range 100 to 50. Multiplier and delta are then interpolated from
                    // neutral toward hardmultiplier and harddelta by p.
                    float p = MathUtil.Uninterpolate((int)Game.ctx.scenario.startup.difficulty, 100f, 50f);
                    multiplier = MathUtil.Interpolate(p, multiplier, hardmultiplier);
                    delta = MathUtil.Interpolate(p, delta, harddelta);
                    active = true;
                    break;
                case StartupSettings.Difficulty.Hard:
                    multiplier = hardmultiplier;
                    delta = harddelta;
                    active = true;
                    break;
            }
            // The active flag stays false for difficulties not listed above, so the base value
            // comes back as is.
            if (active)
            {
                return baseValue * multiplier + delta;
            }
            return baseValue;
        }
    }
}
