using Game.Session;
using UnityEngine;

namespace Game.AI.Actions
{
    /// <summary>Tells the hotel system that guest is done for the day.
    /// The hotel system will pay for the visit and start the process of unassigning and dirtying the room</summary>
    public class ActionHotelDirtyRoom : GameAction
    {
        public ActionHotelDirtyRoom()
        {
        }
        public override GameAction Clone()
        {
            return new ActionHotelDirtyRoom();
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // The hotel system handles payment, unassigning and dirtying; this action always
            // succeeds.
            Game.ctx.sim.hotel.GuestDailyPayAndDirtyRoom(agent);
            Stop(true);
        }
    }
}
