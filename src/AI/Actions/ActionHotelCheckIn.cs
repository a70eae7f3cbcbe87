using Game.Session;
using Game.Session.Entities.Data;

namespace Game.AI.Actions
{
    /// <summary>Attempt to check-in the performer into a hotel room. 
    /// Returns true if performer has room, false otherwise.</summary>
    public class ActionHotelCheckIn : GameAction
    {
        public float sathit;

        public ActionHotelCheckIn()
        {
        }
        public override GameAction Clone()
        {
            ActionHotelCheckIn newAction = new ActionHotelCheckIn();
            newAction.sathit = sathit;
            return newAction;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            // Runs on every update but always stops after one attempt, and succeeds only when a
            // room was given.
            var room = Game.ctx.sim.hotel.GuestCheckIn(agent);
            // The guest still checks in to a dirty room but logs a thought with the sathit
            // valence.
            if (room != null && room.components.hotelroom.isDirty)
            {
                ActionLogThought.AddThought(context.agent, PeepThought.HotelNoCleanRooms, sathit);
            }
            Stop(room != null);
        }
    }
}
