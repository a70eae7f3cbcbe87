using UnityEngine;

namespace Game.Session.Entities.Components {
public abstract class ThrottledComponent : BaseComponent {
    protected float     _timeSinceLastThrottledUpdate;
    protected float     _minUpdateDeltaSeconds  = 1f;

    /// <summary>
    /// Sums sim delta time and passes the whole accumulated time to UpdateThrottled, then resets
    /// the sum to zero, dropping any excess over the threshold.
    /// </summary>
    void Update() {
        _timeSinceLastThrottledUpdate   += Game.ctx.clock.deltaTimeSim;
        if (_timeSinceLastThrottledUpdate >= _minUpdateDeltaSeconds) {
            UpdateThrottled(_timeSinceLastThrottledUpdate);
            _timeSinceLastThrottledUpdate   = 0.0f;
        }
    }
    protected abstract void UpdateThrottled(float dt);
}
}
