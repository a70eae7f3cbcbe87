/*
 * Applies multiplier and delta while a golden age is running, either the one with a given id or
 * any one.
 */
namespace Game.Systems.Values
{
    public class GoldenAgeModifier : AbstractMultiplierDeltaModifier, ISatisfactionModifier
    {
        public string id;
        public bool anyid = false;

        protected override bool IsActive()
        {
            string agehasId = Game.ctx.sim.goldenage.GetActiveAgeIdOrNull();
            // With anyid set, any non-null active age counts; otherwise the active age id must
            // equal id.
            bool flag = anyid ? agehasId != null : agehasId == id;
            return flag;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonGoldenAge;
        }
    }
}
