/*
 * String identifiers for two consultant upgrades, held as plain constants.
 */
namespace Game.Session.Sim
{
	public static class ConsultantUpgradeConstants
	{
		public const string BUILDING_WORKERS = "cons-c-4";
		public const string SERVICE_WORKERS = "cons-c-5";
	}
}
