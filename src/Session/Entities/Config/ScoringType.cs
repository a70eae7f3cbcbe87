/*
 * Which scoring category a business uses: service, restaurant, retail or casino. Workplace marks
 * a service that only employs support workers.
 */
namespace Game.Session.Entities.Config
{
	public enum ScoringType
	{
		Service,
		Restaurant,
		Retail,
		Casino,
		Workplace
	}
}
