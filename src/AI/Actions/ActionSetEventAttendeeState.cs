using Game.Session;

namespace Game.AI.Actions
{
    public class ActionSetEventAttendeeState : GameAction
    {
        public bool attending;

        public ActionSetEventAttendeeState()
        {
        }

        public override GameAction Clone()
        {
            ActionSetEventAttendeeState newAction = new ActionSetEventAttendeeState();
            newAction.attending = attending;
            return newAction;
        }

        /// <summary>
        /// Writes the attendee flag straight onto the peep data and succeeds in the same call.
        /// </summary>
        internal override void OnStarted()
        {
            base.OnStarted();
            agent.data.peep.eventstate.atevent = attending;
            Stop(true);
        }
    }
}
