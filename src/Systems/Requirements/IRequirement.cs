/*
 * Base for all requirements: each can explain itself as a RequirementExplanation.
 */
namespace Game.Systems.Requirements
{
	public interface IRequirement
	{
		RequirementExplanation Explain();
	}
}
