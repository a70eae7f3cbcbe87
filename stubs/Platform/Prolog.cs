// Stand-in for the Prolog engine: there is none here, so every query is answered with that.
namespace Prolog
{
	public static class PrologEngine
	{
		public const string NO_ENGINE = "No Prolog engine here.";

		public static string Run(string query) {
			return NO_ENGINE;
		}
	}
}
