/*
 * Forwards warning and error messages to the on-screen log and to the statistics service, with the
 * version and build string attached. Each target is used only when it exists.
 */

namespace Game.Services
{
    internal static class LoggerCallbacks
    {
        
        public static void DisplayWarning(object message)
        {
            // Both targets hang off Game.serv, so nothing is reported until services exist.
            if (Game.serv == null) return;
            
            if (Game.serv.log != null)
            {
                Game.serv.log.ShowInUI(LoggerLevel.WARNING, "Warning: " + message);
            }
            
            if (Game.serv.stats != null)
            {
                Game.serv.stats.LogError("trace", "warning", Game.settings.GetVersionAndBuildString(), message.ToString());
            }
        }

        public static void DisplayError(object message)
        {
            if (Game.serv == null) return;
            
            if (Game.serv.log != null)
            {
                Game.serv.log.ShowInUI(LoggerLevel.ERROR, "ERROR: " + message);
            }
            
            if (Game.serv.stats != null)
            {
                Game.serv.stats.LogError("trace", "error", Game.settings.GetVersionAndBuildString(), message.ToString());
            }
        }
    }
}
