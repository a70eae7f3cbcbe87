/*
 * A buy mode for utility entities. While it is active, the pipe display shows only the given
 * utility type, with the override keyed by this mode so deactivation clears exactly that override.
 * A cursor that has a closet component is pushed to the front when its depth is set.
 */
using UnityEngine;

using Game.Session.Board;
using Game.Session.Entities.Config;
using System;

namespace Game.Session.Input {
    public class BuyUtilityEntityInputMode : BuyEntityInputMode {

        private RangeType _utility;

        public BuyUtilityEntityInputMode(string templateName, RangeType utility, Action<bool> finishcallback = null) : base(templateName, finishcallback) {
            _utility = utility;
        }

        public BuyUtilityEntityInputMode(EntityTemplate template, RangeType utility, Action<bool> finishcallback = null) : base(template, finishcallback) {
            _utility = utility;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();

            Game.ctx.sim.infra.display.SetPipeOverride(this, new RangeType[] { _utility });
        }

        public override void OnHandlerDeactivated() {
            base.OnHandlerDeactivated();

            Game.ctx.sim.infra.display.ClearPipeOverride(this);
        }

        protected override void SetCursorDepth() {
            base.SetCursorDepth();
            // The closet component is optional; only cursors that have one are pushed to the
            // front.
            if (_cursor.components.closet != null) _cursor.components.closet.PushToFront(true);
        }
    }
}
