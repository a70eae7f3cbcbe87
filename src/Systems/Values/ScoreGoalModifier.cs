/*
 * Compares the business score with the given name against the goal.
 */
namespace Game.Systems.Values
{
    public class ScoreGoalModifier : AbstractCountModifier
    {
        public string name;

        protected override float GetCurrentValue()
        {
            return Game.ctx.sim.biz.score.GetScore(name);
        }
    }
}
