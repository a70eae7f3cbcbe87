using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using UnityEngine;

namespace Game.Session.Entities.Components{
public class TokenGrantComponent : BaseComponent {
	private float _updateOffset;
	
	public TokenGrantComponent() { }

	public TokenGrantConfig config{
		get { return _baseConfig as TokenGrantConfig; }
	}

	public override void OnAfterEntityAdded(bool loaded){
		base.OnAfterEntityAdded(loaded);
		//offset updates so not everything happens at once
		_updateOffset = entity.components.ident.ConvertIdToHashFloat(121); 
	}

	public void Update(){
		if (Game.ctx.clock.DidHourChangeOnLastFrame(_updateOffset))	{
			DoHourlyUpdate();
		}
	}

	private void DoHourlyUpdate() {
		if (config.tokengrants!=null) {
			AttemptTokenGrants();
		}
	}

	public void MaybeGenerateBuzz(Entity peep, bool happy){
		var probability = !happy ? config.upsetbuzzprob : config.happybuzzprob;
		var value = !happy ? -1 : 1;
		// A negative buzz only applies while the player's buzz is above zero, so an upset visitor
		// never pushes it below zero; positive buzz always rolls.
		var buzzIsPositive = value >= 0 || Game.ctx.sim.player.GetTokens(TokenType.Buzz) > 0;
		if (buzzIsPositive) {
			var roll = peep.data.ident.rng.GenerateFloat();
			if (roll < probability) {
				Game.ctx.sim.player.IncrementTokens(TokenType.Buzz, value, _entity);
				entity.data.service.today.buzz += value;
			}
		}
	}

	//NOTES: If our config has a grant array, go through each item, get the next hourly occurance, and decide whether to give the grant or not...  
	private void AttemptTokenGrants() {
		// Skip buildings still awaiting construction.
		if (_entity.components.placement.NeedsToBeBuilt()) {
			//don't generate income on incomplete buildings
			return;
		}
		
		var currentSimTimeInHours = Mathf.FloorToInt(GameClock.FindHourOfDayF(Game.ctx.clock.elapsedSimSeconds));
		var grants = config.tokengrants;
		for (var i = 0; i < grants.Count; i++) {
			var grant = grants[i];
			// Only grants whose hourofday matches the floored current hour fire, e.g. 14.7 floors
			// to 14.
			if (grant.hourofday == currentSimTimeInHours) {
				ProcessGrant(grant);
			}
		}
	}

	private void ProcessGrant(SingleTokenGrant grant) {
		// One roll per grant; a probability of 1 or more always passes.
		var probRoll = _entity.data.ident.rng.GenerateFloat(); // [0,1]
		if (probRoll < grant.probability) {
			var multiplier = GetCustomMultiplier(grant);
			var amount = grant.value * multiplier;
			Game.ctx.sim.player.IncrementTokens(grant.type, amount, _entity);
		}
	}

	private int GetCustomMultiplier(SingleTokenGrant grant) {
		var result = 1;
		if (_entity.components.residence!=null) {
			var occupied = _entity.components.residence.HasResidents;
			if (!occupied) {
				// Empty residences get a zero multiplier, so the grant still rolls but adds
				// nothing.
				result = 0;
			}

			var shouldPerAdult = occupied && grant.peradult;
			if (shouldPerAdult) {
				//NOTE: in the rare case the unit is abandoned, this would be 0 but dying in less than 1 hour is impossible
				result = _entity.data.residence.residents.CountAdults();
			}
		}
		return result;
	}
}

}
