using System;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;

namespace Game.Session.Entities.Components{

	public class TrashComponent : BaseComponent {
		private GridPos _lastpos;
		private float _nextUpdateTs;
		private readonly float REMOVE_CHECK_FREQ_SECONDS = 4*GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
		public TrashComponent() { }

		public TrashConfig config{
			get { return _baseConfig as TrashConfig; }
		}
		
		private void Update(){
			//NOTE: this is a poor man's version of being able to subscribe to placement updates. Replace with a better
			//model if we notice too much inefficiency (but probably don't need to do this due to the quadratic nature)
			var placement = entity.data.placement;
			// Only re-pick the frame when the piece is inserted and its grid position changed
			// since last seen.
			if (placement.inserted && !placement.gridpos.Equals(_lastpos)) {
				_lastpos = placement.gridpos;
				UpdateFrame();
			}
			// Every four sim hours, request removal again unless a removal task is already
			// assigned or waiting, so tasks are not duplicated.
			if (Game.ctx.clock.elapsedSimSeconds>_nextUpdateTs) {
				_nextUpdateTs = Game.ctx.clock.elapsedSimSeconds+REMOVE_CHECK_FREQ_SECONDS;
				TryAddRubbleCleanupTask();
			}
		}
		
		private void UpdateFrame() {
			// An empty animation list makes the modulo throw.
			var count = config.animations.Count;
			var width = Game.ctx.scenario.board.board.width;
			// Frame is chosen from the cell's flattened index, so the same position always shows
			// the same look; Abs keeps negative coordinates from giving a negative index.
			var idx = Math.Abs(_lastpos.x+_lastpos.y*width)%count;
			if (idx>=count || idx<0) {
				Logger.Warning("invalid frame "+idx+" out of "+count);
				return;
			}
			var frame = config.animations[idx];
			entity.components.sprite.SetAnimation(frame, false, null);
		}	

		private void TryAddRubbleCleanupTask() {
			var isAlreadyRemoving = Game.ctx.sim.support.IsTargetTaskAssignedOrWaiting(SupportTaskType.TaskRemove, _entity.id);
			if (!isAlreadyRemoving) {
				Game.ctx.sim.support.AddNewTask(SupportTaskType.TaskRemove, _entity.id,config.removehours);
			}
		}

		public void FinishRubbleRemoval() {
			// Notify move-ins before deleting, while the entity still exists.
			Game.ctx.sim.moveins.OnRubbleRemoval(_entity);
			_entity.components.placement.DeleteEntity(true);
		}
	}
}
