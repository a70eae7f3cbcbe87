using UnityEngine;
using MideTra.AI;
using MideTra.Math;

using Game.Session.Sim;

namespace Game.AI.Actions
{
    /// <summary>
    /// Waits a span of sim time. A random hour range wins, then a minute range, then fixed non-zero
    /// hours, then minutes, then raw sim seconds.
    /// </summary>
    public class ActionPause : GameAction
    {
        public float gamehours;
        public float gameminutes;
        public float simseconds;

        public RandomRangeF gamehoursrange;
        public RandomRangeF gameminutesrange;

        float _startTime;
        float _endTime;

        public ActionPause() {}
        public ActionPause(float simseconds)
        {
            this.simseconds = simseconds;
        }

        public override GameAction Clone()
        {
            ActionPause cloned = new ActionPause();
            cloned.gamehours = this.gamehours;
            cloned.gameminutes = this.gameminutes;
            cloned.simseconds = this.simseconds;

            cloned.gamehoursrange = this.gamehoursrange;
            cloned.gameminutesrange = this.gameminutesrange;

            return cloned;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // A zero field falls through to the next, so with everything unset the pause is zero
            // seconds and ends on the first update.
            float simsecs =
                (gamehoursrange != null) ? this.agent.data.ident.rng.Generate(gamehoursrange) * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR
                : (gameminutesrange != null) ? this.agent.data.ident.rng.Generate(gameminutesrange) * GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE 
                : (gamehours != 0) ? gamehours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR
                : (gameminutes != 0) ? gameminutes * GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE
                : simseconds; 
            
            _startTime = Game.ctx.clock.elapsedSimSeconds;
            _endTime = _startTime + simsecs;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            float elapsedsimsecs = Game.ctx.clock.elapsedSimSeconds;
            if (elapsedsimsecs >= _endTime)
            {
                Stop(true);
            }
        }
    }
}
