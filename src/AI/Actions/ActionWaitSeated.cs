using System.Collections.Generic;
using MideTra.AI;
using Game.Session;
using UnityEngine;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Entities.Components;
using MideTra.Math;
using Game.Services.Settings;

namespace Game.AI.Actions
{
	/*
	 * Wait until the target service (by id) can accept the agent.
	 * 
	 */
	public class ActionWaitSeated : GameAction
	{
		public static readonly int timeoutSimSeconds = 10;
		public List<PeepAnim> fallbackanims;
		
		private float _startTime;
		private float _endTime;
		
		public ActionWaitSeated()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new ActionWaitSeated();
			newaction.fallbackanims = fallbackanims;
			
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();

			var service = Game.ctx.entityman.Find(context.targetid);
			if (service == null || service.components.service == null) {
				Stop(false);
			} else {
				PlayAnimation(service);
				// Unlike waiting in line, the result of AddToSitting is not checked.
				service.components.service.AddToSitting(context.agent, OnFinished);
				_startTime = Game.ctx.clock.elapsedSimSeconds;
				_endTime = _startTime + timeoutSimSeconds;
			}
		}
		
		/// <summary>
		/// Note the polarity: Stop receives timedout directly, so a timed-out sitting is reported
		/// as success, unlike ActionWaitInLine.
		/// </summary>
		void OnFinished(bool timedout)
		{
			if (this.IsActive) {
				Stop(timedout);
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
			if (now >= _endTime) {
				var service = Game.ctx.entityman.Find(context.targetid);
				if (service == null || service.components.service == null) {
					Stop(false);
				}
			}
		}

		/// <summary>
		/// Prefers the claimed seat's own animation. When it is not available, it plays a random
		/// fallback animation.
		/// </summary>
		private void PlayAnimation(Entity target)
		{
			bool good = TryUseClaimedAnchor(target);
			if (!good) {
				var anim = context.agent.data.ident.rng.PickElement(fallbackanims);
				context.agent.components.peep.PlayAnimation(anim);
			}
		}
		
		/// <summary>
		/// Moves the agent onto the reserved seat offset and plays its gendered animation. It
		/// returns false when there is no reservation, position or animation. The move happens
		/// before the animation check, so a false result can still leave the agent relocated.
		/// </summary>
		private bool TryUseClaimedAnchor(Entity target)
		{
			Entity agent = context.agent;
			var res = target.components.reservations;
			if (res == null) {
				return false;
			}
			var anchor = res.FindClaimedAnchorOrNull(agent);
			if (anchor == null) {
				return false;
			}
			var pos = target.components.placement.GetWorldPosition();
			if (pos == null) {
				return false;
			}
			var wp = pos.Value;
			wp.x += anchor.Value.dx;
			wp.y += anchor.Value.dy;
			agent.components.placement.MoveWorld(wp);
			
			// Gender.F uses animf and every other value uses animm.
			var anim = agent.data.peep.gender == Gender.F ? anchor.Value.animf : anchor.Value.animm;
			if (anim == null) {
				return false;
			}
			agent.components.sprite.SetAnimation(anim, false, null);

			return true;
		}
	}
}
