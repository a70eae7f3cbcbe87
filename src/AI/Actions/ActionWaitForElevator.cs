using MideTra.AI;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Session;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;

namespace Game.AI.Actions
{
	/*
	 * Waits for the doors of the elevator to open,
	 * Complains if the doors are broken.
	 */
	public class ActionWaitForElevator : GameAction
	{
		public const float ACTION_TIMEOUT_HOURS = 0.8f;
		
		public bool entry;
		
		private float _startTime;
		private float _timeoutTime;
		private Session.Entities.Entity _elevator;
		private bool _complained;
		
		public ActionWaitForElevator()
		{
			
		}
		
		public ActionWaitForElevator(bool entry)
		{
			this.entry = entry;
		}
		
		override public GameAction Clone()
		{
			var newaction = new ActionWaitForElevator();
			newaction.entry = this.entry;
			
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();

			_startTime = Game.ctx.clock.elapsedSimSeconds;
			// Example: 0.8 hours times SIM_SECONDS_PER_CALENDAR_HOUR gives the timeout in sim
			// seconds.
			_timeoutTime = _startTime + ACTION_TIMEOUT_HOURS * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			var currentpos = agent.components.placement.GetGridPosition();
			// The agent must be standing on the elevator cell; any other entity with no path
			// component fails at once.
			_elevator = Game.ctx.board.grid.FindEntityOrNull(currentpos);
			
			if (_elevator == null || _elevator.components.path == null) {
				Stop(false);
				return;
			}

			_elevator.components.path.RequestOpen();
		}
		
		override internal void OnUpdate()
		{
			base.OnUpdate();
			
			var now = Game.ctx.clock.elapsedSimSeconds;
			
			// The timeout is checked before anything else, so a door that stays shut always fails
			// after 0.8 game hours.
			if (now >= _timeoutTime) {
				Stop(false);
				return;
			}
			
			if (_elevator == null || _elevator.data.path == null || !_elevator.enabled || !_elevator.initialized) {
				Stop(false);
				return;
			}

			var ignore = agent.components.peep.DoesIgnoreBreakage();
			// Only entry checks breakage. The first pass interrupts with a complaint; the next
			// pass after it succeeds, so the agent does not complain in a loop.
			if (entry && _elevator.data.placement.broken && !ignore) {
				if (!_complained) {
					(Script as GameScript).InterruptWithActions(ActionCheckBrokenPathElement.MakeComplaintActions());
					_complained = true;
				} else {
					Stop(true); //Alert video wouldn't unpause.
				}
				return;
			}

			bool fastspeed = Game.ctx.clock.IsSpeedFasterThanNormal;
			// At faster-than-normal speed the door animation is not waited for.
			if (fastspeed || _elevator.data.path.open) {
				Stop(true);
				return;
			}
			
		}
	}
}
