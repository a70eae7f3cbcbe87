/*
 * Compares a hotel rating percent against the goal, taken from the overall, recent, today's or
 * yesterday's rating according to scope, and reports the hotel-rating reason.
 */
using MideTra.Math;

namespace Game.Systems.Values
{
    public class HotelRatingModifier : AbstractCountModifier, ISatisfactionModifier
    {
        public enum Scope
        {
            Overall,
            Recent,
            Today,
            Yesterday
        }
        public Scope scope;
        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonHotelRating;
        }
        protected override float GetCurrentValue()
        {
            var ratings = Game.ctx.sim.hotel.data.allratings;
            switch (scope)
            {
                case Scope.Today:
                    return ratings.today.percent;
                case Scope.Yesterday:
                    return ratings.yesterday.percent;
                case Scope.Recent:
                    return ratings.recent.percent;
                case Scope.Overall:
                // Overall also serves as the fallback for any unlisted scope value.
                default:
                    return ratings.overall.percent;
            }
        }
    }
}
