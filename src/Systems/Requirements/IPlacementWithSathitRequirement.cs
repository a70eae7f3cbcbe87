/*
 * Placement requirement that can also recheck an already placed entity and report a satisfaction
 * offset when that check fails.
 */
using Game.Session.Entities;

namespace Game.Systems.Requirements
{
	public interface IPlacementWithSathitRequirement : IPlacementRequirement, IRequirement
	{
		bool IsPlacementStillValid(Entity caller);
		float SatisfactionOffsetOnFailure();
	}
}
