/*
 * Applies multiplier and delta while the consultant upgrade with the given id is active.
 */
namespace Game.Systems.Values
{
    public class ConsultantUpgradeModifier : AbstractMultiplierDeltaModifier
    {
        public string id;

        protected override bool IsActive()
        {
            bool active = Game.ctx.sim.consultants.IsUpgradeActive(id);
            return active;
        }
    }
}
