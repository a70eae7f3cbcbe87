/*
 * Connects the global Logger to the game: while the service runs, every warning and error goes
 * through LoggerCallbacks to the on-screen log and the statistics service. The on-screen log is a
 * modding aid: with the modding log on, messages appear as tickers in a running session's HUD,
 * those logged while no tickers show once they are up.
 */
using System.Collections.Generic;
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

        /// <summary>
        /// Messages logged with the modding log on, kept until a session's tickers show them.
        /// </summary>
        private readonly List<string> _waiting = new List<string>();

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

            _waiting.Add(message);
            var tickers = (Game.ctx != null && Game.ctx.hud != null) ? Game.ctx.hud.tickers : null;
            if (tickers != null && tickers.showing)
            {
                ShowWaiting(tickers);
            }
        }

        /// <summary>
        /// Shows the messages kept while no tickers showed; the ticker panel calls it once it is up.
        /// </summary>
        public void ShowWaiting(TickerPanel tickers)
        {
            _showing = true;
            try
            {
                foreach (var message in _waiting)
                {
                    tickers.Add(new TickerEntryText(message, TICKER_SECONDS));
                }
            }
            finally
            {
                _waiting.Clear();
                _showing = false;
            }
        }
    }
}
