/*
 * Ranks log severity from 0 to 4. INFO is 0, below DEBUG at 1, and CRITICAL is 4.
 */
namespace Game.Services
{
    public enum LoggerLevel
    {
        INFO,
        DEBUG,
        WARNING,
        ERROR,
        CRITICAL,
    }
}
