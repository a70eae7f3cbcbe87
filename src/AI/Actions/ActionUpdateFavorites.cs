using System;
using MideTra.AI;
using Game.Session;

namespace Game.AI.Actions
{
	/*
	 * Action to add or update the favorites of a character.
	 */
	public class ActionUpdateFavorites : GameAction
	{
		public enum Order { TrySet, Reset }
		
		public Order action;
		public float prob = 1f;
		
		override public GameAction Clone()
		{
			var newaction = new ActionUpdateFavorites();
			newaction.action = this.action;
			newaction.prob = this.prob;
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();

			// A roll from the agent's own rng is compared to prob; prob 1 always acts and prob 0
			// never does.
			var prob = agent.data.ident.rng.GenerateFloat();
			if (prob < this.prob) {
				switch (action) {
				case Order.TrySet:
					TrySet();
					break;
				case Order.Reset:
					Reset();
					break;
				}
			}

			Stop(true);
		}
		
		private void Reset()
		{
			var poi = gamescript.ctx.poi;
			agent.components.peep.TryRemoveSpecificFavorite(taskname, poi);
		}
		
		private void TrySet()
		{
			var poi = gamescript.ctx.poi;

			// A POI id of 0 means no POI, so the lookup is skipped. Only entities with a unit
			// config can become favourites.
			Session.Entities.Entity entity = poi == 0 ? null : Game.ctx.entityman.Find(poi);
			if (entity == null || entity.config.unit == null) {
				return;
			}

			agent.components.peep.TryAddAsFavoriteIfAppropriate(taskname, entity);
		}
	}
}
