using Game.Session;

namespace Game.AI.Actions
{
    /// <summary>Finds a cleaner to check out. Waits until cleaner is ready.</summary>
    public class ActionHotelCheckOutOrAbort : GameAction
    {
        public ActionHotelCheckOutOrAbort()
        {
        }

        public override GameAction Clone()
        {
            return new ActionHotelCheckOutOrAbort();
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            // The result is reported at once; the action always stops after one attempt.
            bool success = Game.ctx.sim.hotel.GuestTryCheckOut(agent, true);
            Stop(success);
        }
    }
}
