/*
 * Requirement deciding whether a template may be placed at a given cell and root position.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Requirements
{
	public interface IPlacementRequirement : IRequirement
	{
		bool CanPlace(EntityTemplate template, GridCell cell, GridPos root);
	}
}
