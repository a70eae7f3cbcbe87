namespace Game.Services.Settings
{
	/// <summary>
	/// One selectable starting preset of difficulty, money and economy.
	/// </summary>
	public class StartupSettings
	{
		/// <summary>
		/// Values read as percentages with Standard as 100: Easy is 200, twice the standard value,
		/// and Hard is 50, half of it.
		/// </summary>
		public enum Difficulty
		{
			Easy = 200,
			Standard = 100,
			Harder = 75,
			Hard = 50,
		}

		public string locname;
		public string locdesc;
		public bool defaultChoice;
		public Difficulty difficulty = Difficulty.Standard;
		public int startingMoney;
		public float startingEconomy;
	}
}
