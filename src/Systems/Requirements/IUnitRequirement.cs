/*
 * Requirement deciding whether a unit built from a template may be added.
 */
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements
{
	public interface IUnitRequirement : IRequirement
	{
		bool CanAddUnit(EntityTemplate template);
	}
}
