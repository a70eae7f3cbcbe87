/*
 * Smart value modifier that names the satisfaction reason it stands for.
 */
namespace Game.Systems.Values
{
	public interface ISatisfactionModifier : ISmartValueModifier
	{
		SatisfactionReason GetReason();
	}
}
