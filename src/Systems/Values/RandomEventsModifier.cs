/*
 * Applies multiplier and delta while random events are active.
 */
namespace Game.Systems.Values
{
    public class RandomEventsModifier : AbstractMultiplierDeltaModifier
    {
        public string id;
        public bool anyid = false;

        protected override bool IsActive()
        {
            // With anyid set, any active event counts; otherwise only the event with this id does.
            return anyid ? Game.ctx.sim.randomevents.IsAnyActive : Game.ctx.sim.randomevents.IsActive(id);
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonRandomEvents;
        }
    }
}
