using System;
using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;
using Game.Session.Sim;

namespace Game.AI.Actions.Tutorial
{
	public class TutPanCamera : GameAction
	{
		public GridPosF pos = new GridPosF();
		public float zoom = CameraService.INITIAL_ZOOM;
		public float seconds = 1;
		public bool blocking = false;

		private float _startTimeReal;
		
		public TutPanCamera()
		{

		}

		override public GameAction Clone()
		{
			var newaction = new TutPanCamera();
			newaction.pos = pos;
			newaction.zoom = zoom;
			newaction.seconds = seconds;
			newaction.blocking = blocking;
			return newaction;
		}

		override internal void OnStarted()
		{
			base.OnStarted();

			_startTimeReal = UnityEngine.Time.realtimeSinceStartup;

			var worldpos = (UnityEngine.Vector2)pos.ToWorldPos();

			var distToPos = UnityEngine.Vector2.Distance(worldpos, Game.serv.camera.GetPosition());
			// Differences of 0.01 or less count as already in place, which avoids zero-length
			// tweens.
			bool movingCamera = distToPos > 0.01f;
			var zoomDif = Math.Abs(zoom - Game.serv.camera.GetZoom());
			bool zoomingCamera = zoomDif > 0.01f;

			if (movingCamera && zoomingCamera) {
				// Position and zoom are tweened together only when both change; otherwise the
				// single relevant setter is used.
				Game.serv.camera.TutorialTweenPositionAndZoom(worldpos, zoom, seconds);
			} else if (movingCamera) {
				// With seconds equal to 0 the change is instant.
				Game.serv.camera.SetPosition(worldpos, tween:seconds > 0, tweenSeconds: seconds);
			} else if (zoomingCamera) {
				Game.serv.camera.SetZoom(zoom, tween: seconds > 0, tweenSeconds: seconds);
			}
			
			// A blocking pan waits out the full duration in real time, so it is unaffected by game
			// speed or pause. With nothing to move, it ends at once.
			if (!blocking || (!movingCamera && !zoomingCamera)) {
				Stop(true);
			}
		}

		override internal void OnUpdate()
		{
			base.OnUpdate();
			
			var endTimeReal = _startTimeReal + seconds;
			
			if (blocking && UnityEngine.Time.realtimeSinceStartup >= endTimeReal) {
				Stop(true);
			}
		}
	}
}
