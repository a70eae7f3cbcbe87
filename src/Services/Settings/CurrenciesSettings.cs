namespace Game.Services.Settings
{
	/// <summary>
	/// Tuning for special currencies: favors and buzz.
	/// </summary>
	public class CurrenciesSettings
	{
		public FavorsSettings favors;
		public GoldenAgeSettings buzz;
	}
}
