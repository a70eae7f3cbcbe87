/*
 * Keeps the error reports and event counts the game hands it. The analytics server cannot be
 * reached from here, so nothing is ever sent.
 */
using System.Collections.Generic;
using MideTra.Services;

namespace Game.Services
{
    public class AnalyticsService : IService
    {
        /// <summary>
        /// Reports beyond this many are counted but not kept.
        /// </summary>
        private const int MAX_ERRORS = 100;

        private List<string> _errors;
        private Dictionary<string, int> _counts;

        public void Initialize()
        {
            _errors = new List<string>();
            _counts = new Dictionary<string, int>();
        }

        public void Release()
        {
            _errors = null;
            _counts = null;
        }

        /// <summary>
        /// Counts the report under its category and type, for example "trace/error", and keeps its
        /// text.
        /// </summary>
        public void LogError(string category, string type, string version, string message)
        {
            if (_counts == null)
            {
                return;
            }

            string key = category + "/" + type;
            _counts.TryGetValue(key, out int count);
            _counts[key] = count + 1;

            if (_errors.Count < MAX_ERRORS)
            {
                _errors.Add(key + " " + version + ": " + message);
            }
        }
    }
}
