namespace Game.Services.Settings
{
	public class WorldSettings
	{
		public WeatherDefinition weather;
		public BuildingsDefinition buildings;
	}

	/// <summary>
	/// Chance of rain per day.
	/// </summary>
	public class WeatherDefinition
	{
		public float dailyrainprobability;
	}

	/// <summary>
	/// Background skyline generation; depth defaults to the range 150 to 500 unless tuning data
	/// overrides it.
	/// </summary>
	public class BuildingsDefinition
	{
		public System.Collections.Generic.List<BuildingDefinition> templates;
		public int buildingwidth;
		public int boundingbuildingdepth;
		public int heightvariation;
		public int depthperheight;
		public float mindepth = 150;
		public float maxdepth = 500;
	}

	public class BuildingDefinition
	{
		public ScenarioDefinition.BackdropStyle backdrop;
		public string groundfloor;
		public string secondfloor;
		public string repeatfloor;
		public string roof;
		public string rooflayers;
	}
}
