using System.Collections.Generic;
using MideTra.AI;
using Game.Session;
using UnityEngine;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.Math;

namespace Game.AI.Actions
{
	/*
	 * Wait in line until the service
	 * (by id), can accept the agent. Plays either
	 * of the animations found in list
	 * animations. 
	 * 
	 */
	public class ActionWaitInLine : GameAction
	{
		/// <summary>
		/// The same value is passed to the service and used for the local deadline.
		/// </summary>
		public static readonly int timeoutSimSeconds = 10;
		public List<PeepAnim> animations;
		
		private float _startTime;
		private float _endTime;
		
		public ActionWaitInLine()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new ActionWaitInLine();
			// The animation list is shared by reference between clones.
			newaction.animations = animations;
			
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();

			// Plays before the service check, so the animation still starts even when joining the
			// line fails.
			var anim = context.agent.data.ident.rng.PickElement(animations);
			context.agent.components.peep.PlayAnimation(anim);
			
			var service = Game.ctx.entityman.Find(context.targetid);
			if (service == null || service.components.service == null) {
				Stop(false);
			} else {
				var success = service.components.service.AddToWaiting(context.agent, timeoutSimSeconds, WaitFinishedCallback);
				if (!success) {
					Stop(false);
				} else {
					_startTime = Game.ctx.clock.elapsedSimSeconds;
					_endTime = _startTime + timeoutSimSeconds;
				}
			}
		}
		
		/// <summary>
		/// The service may call back after this action has ended; IsActive guards against stopping
		/// twice. A timeout counts as failure.
		/// </summary>
		void WaitFinishedCallback(bool timedout)
		{
			if (this.IsActive) {
				Stop(!timedout);
			}
		}
		
		override internal void OnUpdate()
		{
			base.OnUpdate();
			
			if (context == null) {
				Logger.Warning("Lost context!");
				Stop(false);
				return;
			}
			
			var now = Game.ctx.clock.elapsedSimSeconds;
			// After the deadline, this only fails when the service has vanished. Otherwise it
			// keeps waiting for the callback.
			if (now >= _endTime) {
				var service = Game.ctx.entityman.Find(context.targetid);
				if (service == null || service.components.service == null) {
					Stop(false);
				}
			}
			
		}
	}
}
