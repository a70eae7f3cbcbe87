/*
 * Connects the global Logger to the game: while the service runs, every warning and error goes
 * through LoggerCallbacks to the on-screen log and the statistics service. The on-screen log is a
 * modding aid: with the modding log on, messages appear as tickers in a running session's HUD.
 */
using Game.UI.Session.HUD;
using MideTra.Services;

namespace Game.Services
{
    public class LoggerService : IService
    {
        /// <summary>
        /// How long a logged message stays in the ticker, in seconds.
        /// </summary>
        private const float TICKER_SECONDS = 10f;

        public bool ModdingLogEnabled { get; set; }

        /// <summary>
        /// Set while a message is being shown, so a warning raised by the ticker itself is not
        /// shown again.
        /// </summary>
        private bool _showing;

        public void Initialize()
        {
            Logger.OnWarning += LoggerCallbacks.DisplayWarning;
            Logger.OnError += LoggerCallbacks.DisplayError;
        }

        public void Release()
        {
            Logger.OnWarning -= LoggerCallbacks.DisplayWarning;
            Logger.OnError -= LoggerCallbacks.DisplayError;
        }

        public void ShowInUI(LoggerLevel level, string message)
        {
            if (!ModdingLogEnabled || _showing)
            {
                return;
            }

            var tickers = (Game.ctx != null && Game.ctx.hud != null) ? Game.ctx.hud.tickers : null;
            if (tickers == null || !tickers.showing)
            {
                return;
            }

            _showing = true;
            try
            {
                tickers.Add(new TickerEntryText(message, TICKER_SECONDS));
            }
            finally
            {
                _showing = false;
            }
        }
    }
}
