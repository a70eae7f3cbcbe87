/*
 * Applies multiplier and delta depending on whether the current scenario matches the configured
 * tags.
 */
namespace Game.Systems.Values
{
    public class ScenarioModifier : AbstractMultiplierDeltaModifier
    {
        public enum ResultType
        {
            Fail,
            Pass
        };
        public ResultType when;
        public TagList tags;
        protected override bool IsActive()
        {
            bool match = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
            bool active = when == ResultType.Pass;
            // With when set to Pass, the modifier is active when the tags match; with Fail, it is
            // active when they don't.
            bool active2 = match == active;
            return active2;
        }
    }
}
