/*
 * Requirement checked on an entity against game state, with a satisfaction offset for failure.
 */
using Game.Session.Entities;

namespace Game.Systems.Requirements
{
	public interface IGameStateRequirement : IRequirement
	{
		bool IsSatisfied(Entity caller);
		float SatisfactionOffsetOnFailure();
	}
}
