/*
 * Which scoring category a business uses: service, restaurant, retail or casino.
 */
namespace Game.Session.Entities.Config
{
	public enum ScoringType
	{
		Service,
		Restaurant,
		Retail,
		Casino
	}
}
