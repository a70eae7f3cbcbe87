/*
 * Runs one services_report query through the prolog service, but only when a session exists.
 */
namespace Game {
    public class TestProlog {
        public static void RunTest() {
            if (Game.ctx == null) return;

            Game.serv.prolog.Run("X:services_report.", true);
        }
    }
}
