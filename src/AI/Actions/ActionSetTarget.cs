using System;
using MideTra.AI;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Board;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using UnityEngine;

namespace Game.AI.Actions
{
	/*
	 * Basic action to set the target of the current context.
	 * Pathfinding in particular require that the context contain a target. 
	 * Currently the target can be a unit, a character, or a position on the ground,
	 * Although there are many helpers to find specific targets or random target positions based on higher-level
	 * contexts (a random point in a room, a spawnpoint, the main entrance, a specific service station, etc).
	 */
	public class ActionSetTarget : GameAction
	{
		public ActionSetTarget()
		{
		}

		
		override public GameAction Clone()
		{
			ActionSetTarget newAction = new ActionSetTarget();
			newAction.type = type;
			newAction.xoffset = new MideTra.Math.RandomRangeF(xoffset.from, xoffset.to);
			newAction.sleep = sleep;
			return newAction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Both fields are cleared first, so a lookup that finds nothing leaves the context
			// with no target rather than a stale one from an earlier step.
			context.targetid = 0;
			context.targetpos = null;
			
			switch (type) {
			case TargetType.CurrentUnit:
				Entity currentEnt = Game.ctx.board.grid.FindEntityOrNull(context.agent.data.placement.gridpos);
				if (currentEnt != null) {
					context.targetid = currentEnt.id;
				}
				break;
			case TargetType.LobbyEntrance:
				context.targetpos = Game.ctx.board.grid.FindEntrance().pos;
				break;
			case TargetType.BoardExit:
				context.targetpos = FindSpawner();
				break;
			case TargetType.Workplace:
				context.targetpos = FindWorkplaceTarget(context.agent.data.peep.workid);
				break;
			case TargetType.Home:
				PopulateContextWithHomeTarget();
				break;
			case TargetType.POI:
				PopulateContextWithPOITarget();
				break;
			case TargetType.Task:
				PopulateContextWithTaskTarget();
				break;
			case TargetType.Vending:
				PopulateContextWithPOIAnchor(ActionSetTarget.POIContext.Vending);
				break;
			case TargetType.HotelFrontDesk:
				PopulateContextWithPOIAnchor(ActionSetTarget.POIContext.Visitor);
				break;
			case TargetType.EventSpacePrep:
				PopulateContextWithPOIAnchor(ActionSetTarget.POIContext.Service);
				break;
			case TargetType.EventSpacePerform:
				PopulateContextWithPOIAnchor(ActionSetTarget.POIContext.Performer);
				break;
			case TargetType.EventSpaceAttend:
				PopulateContextWithPOIAnchor(ActionSetTarget.POIContext.Visitor);
				break;
			case TargetType.Casino:
				PopulateContextWithPOIAnchor(ActionSetTarget.POIContext.Casino);
				break;
			default:
				Logger.Error("Can't find action target of type: "+type);
				break;
			}
			
			// Always finishes successfully, even when no target was found; callers must check
			// targetid/targetpos themselves.
			Stop(true);
		}
		
		private GridPosF? FindTarget(int id)
		{
			if (id == 0)
				return null;
			
			var target = Game.ctx.entityman.Find(id);
			if (target == null)
				return null;
			
			return GetRandomizedFootprint(target);
		}
		
		/// <summary>
		/// Takes the footprint centre and shifts only x by a roll from xoffset; the default range
		/// 0..0 keeps the exact centre.
		/// </summary>
		private GridPosF GetRandomizedFootprint(Entity target)
		{
			var rng = context.agent.data.ident.rng;
			GridPosF spot;
			target.components.placement.GetFootprintCenter(out spot);
			spot.x += rng.Generate(xoffset);
			return spot;
		}
		
		/// <summary>
		/// With no workstation anchor this falls back to a jittered footprint spot. Otherwise the
		/// anchor is added in world space to the unit origin and converted back without snapping,
		/// so the agent can stand between grid cells.
		/// </summary>
		private GridPosF? FindWorkplaceTarget(int id)
		{
			Entity agent = context.agent;
			Entity target = Game.ctx.entityman.Find(id);
			if (target == null) return null;
			
			var anchor = agent.components.peep.FindWorkstation();
			if (!anchor.HasValue) {
				return GetRandomizedFootprint(target);
			}
			
			var tpos = target.components.placement.GetGridPosition();
			var wp = Game.ctx.board.grid.GridPosToWorldPos(tpos).Add(anchor.Value.GetPos(agent.data.ident.rng));
			var gp = Game.ctx.board.grid.WorldPosToGridPosFNotSnapping(wp);
			return gp;
		}
		
		private GridPosF FindSpawner()
		{
			var spawner = context.agent.components.peep.FindSpawnerPos();
			if (spawner != null) {
				return spawner.Value;
			}
			return Game.ctx.sim.spawners.GetDefaultSpawnPoint();
		}
		
		/// <summary>
		/// An anchor is a world-space offset from the target's grid origin. Without one, a
		/// randomised footprint spot is used. targetid is set in both cases.
		/// </summary>
		private void PopulateContextHelper(Entity target, WorldPos? anchor)
		{
			GridPosF pos;
			if (anchor.HasValue) {
				var offset = Game.ctx.board.grid.WorldPosToGridPosFNotSnapping(anchor.Value);
				pos = target.components.placement.GetGridPosition().Add(offset);
			} else {
				pos = GetRandomizedFootprint(target);
			}
			
			context.targetid = target.id;
			context.targetpos = pos;
		}
		
		private void PopulateContextWithTaskTarget()
		{
			var task = context.agent.components.peep.GetTaskUnsafe();
			if (task == null) {
				return;
			}

			Entity target = Game.ctx.entityman.Find(task.targetid);
			if (target == null) {
				return;
			}

			var anchor = context.agent.components.peep.FindServiceAnchor(target);
			PopulateContextHelper(target, anchor);
		}
		
		private void PopulateContextWithPOITarget()
		{
			// With no POI set in the script context, the target is left empty.
			if (!gamescript.ctx.IsPoiSet) {
				return;
			}
			Entity target = Game.ctx.entityman.Find(gamescript.ctx.poi);
			if (target == null) {
				return;
			}
			
			var anchor = context.agent.components.peep.FindVisitorAnchor(target, context.agent.data.ident.rng);
			PopulateContextHelper(target, anchor);
		}
		
		private void PopulateContextWithHomeTarget()
		{
			PeepData data = context.agent.data.peep;
			Entity target = Game.ctx.entityman.Find(data.homeid);
			if (target == null) {
				Logger.Warning("My home is suddenly gone: " + context.agent.GetUniqueName() );
				return;
			}
			
			// The sleep flag is passed on, so a home target can pick a different reserved anchor
			// when the agent is going to bed.
			var anchor = context.agent.components.peep.FindReservedAnchor(target, this.sleep);
			PopulateContextHelper(target, anchor);
		}
		
		/// <summary>
		/// Chooses how the anchor is found from the role the agent plays at the POI. Any unhandled
		/// context logs a warning and falls back to a visitor anchor.
		/// </summary>
		private void PopulateContextWithPOIAnchor(POIContext poictx)
		{
			if (!gamescript.ctx.IsPoiSet) {
				return;
			}
			Entity target = Game.ctx.entityman.Find(gamescript.ctx.poi);
			if (target == null) {
				return;
			}
			
			WorldPos? anchor = null;
			switch (poictx) {
			case POIContext.Vending:
			case POIContext.Performer:
			case POIContext.Casino:
				// Vending, performer and casino spots are reservations, never sleeping ones.
				anchor = context.agent.components.peep.FindReservedAnchor(target, sleep: false);
				break;
			case POIContext.Service:
				anchor = context.agent.components.peep.FindServiceAnchor(target);
				break;
			case POIContext.Visitor:
				anchor = context.agent.components.peep.FindVisitorAnchor(target, context.agent.data.ident.rng);
				break;
			default:
				Logger.Warning("Missing handler for context "+poictx);
				anchor = context.agent.components.peep.FindVisitorAnchor(target, context.agent.data.ident.rng);
				break;
			}
			
			PopulateContextHelper(target, anchor);
		}

		public enum TargetType
		{
			LobbyEntrance,
			BoardExit,
			Workplace,
			Home,
			CurrentUnit,
			POI, //Any kind of Point of Interest on the floor
			Task,
			Vending,
			HotelFrontDesk,
			EventSpacePrep,
			EventSpacePerform,
			EventSpaceAttend,
			Casino
		}
		public enum POIContext
		{
			Vending,
			Service,
			Visitor,
			Performer,
			Casino
		}
		
		public TargetType type;
		public bool sleep = false;
		/// <summary>
		/// X jitter in grid units, added to footprint centres only, never to anchor-based
		/// positions.
		/// </summary>
		public MideTra.Math.RandomRangeF xoffset = new MideTra.Math.RandomRangeF(0, 0);
	}
}
