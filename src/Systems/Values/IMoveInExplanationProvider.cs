/*
 * Satisfaction modifier that also reports whether its effect counts as positive.
 */
namespace Game.Systems.Values
{
	public interface IMoveInExplanationProvider : ISatisfactionModifier, ISmartValueModifier
	{
		bool IsPositive();
	}
}
