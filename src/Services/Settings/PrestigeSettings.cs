using MideTra.Math;

namespace Game.Services.Settings
{
	/// <summary>
	/// Prestige tuning: a step mapping for the population contribution and a decay rate for
	/// penalties.
	/// </summary>
	public class PrestigeSettings
	{
		public StepFunctionMapper populationcontrib;
		public float penaltydecay;
	}
}
