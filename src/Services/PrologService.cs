/*
 * Front end to the Prolog engine: runs queries and keeps the modding console switch. With echo
 * set, the query and the engine's answer are written to the log.
 */
using MideTra.Services;

namespace Game.Services
{
    public class PrologService : IService
    {
        public bool IsConsoleEnabled { get; set; }

        public void Initialize()
        {
        }

        public void Release()
        {
            IsConsoleEnabled = false;
        }

        public string Run(string query, bool echo)
        {
            string result = Prolog.PrologEngine.Run(query);
            if (echo)
            {
                Logger.Log("?- " + query);
                Logger.Log(result);
            }
            return result;
        }
    }
}
