using System;
using System.Collections.Generic;
using MideTra.AI;
using Game.Session;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;

namespace Game.AI.Actions
{
	/*
	 * Check to see if the supplied path
	 * (by id), is broken. 
	 */
	public class ActionCheckBrokenPathElement : GameAction
	{
		/// <summary>
		/// Happiness change logged with the complaint thought.
		/// </summary>
		public const float COMPLAINT_VALENCE_CHANGE = -0.1f;
		public const float COMPLAINT_LENGTH_HOURS = 0.4f;
		
		public int pathid;
		
		public ActionCheckBrokenPathElement()
			: this(0)
		{
			
		}
		
		public ActionCheckBrokenPathElement(int pathid)
		{
			this.pathid = pathid;
		}

		/// <summary>
		/// A new list is built on every call, so each interruption gets its own action instances.
		/// </summary>
		public static List<MideTra.AI.Action> MakeComplaintActions()
		{
			var actions = new List<MideTra.AI.Action>();
			
			actions.Add(new ActionSetAnimation { name = PeepAnim.PeepUnhappy });
			actions.Add(new ActionLogThought {
				thought = PeepThought.PathFailBroken,
				valence = COMPLAINT_VALENCE_CHANGE
			});
			actions.Add(new ActionPause { gamehours = COMPLAINT_LENGTH_HOURS });

			return actions;
		}
		
		override public GameAction Clone()
		{
			var newaction = new ActionCheckBrokenPathElement();
			newaction.pathid = this.pathid;
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			var path = Game.ctx.entityman.Find(pathid);
			var ignore = agent.components.peep.DoesIgnoreBreakage();
			
			// When the path is broken and the agent does not ignore breakage, the script is
			// interrupted with the complaint sequence, and this action is not stopped here.
			if (!ignore && path != null && path.components.placement != null && path.components.placement.IsBroken) {
				(Script as GameScript).InterruptWithActions(MakeComplaintActions());
			} else {
				Stop(true);
			}
		}
		
		/// <summary>
		/// Runs when control returns after the interruption and ends the check as a success.
		/// </summary>
		override internal void OnUpdate()
		{
			base.OnUpdate();
			
			Stop(true);
		}
    }

}
