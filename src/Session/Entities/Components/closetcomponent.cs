using Game.Entities.Config;
using Game.Services;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Events;
using UnityEngine;

namespace Game.Session.Entities.Components {
public class ClosetComponent : BaseComponent {
    public ClosetComponent() {}

    public ClosetConfig config { get { return _baseConfig as ClosetConfig; } }

    /// <summary>
    /// Null config or opx throws here; the evaluated value is cast to Money.
    /// </summary>
    public Money        GetUtilitiesOpx()     { return (Money)config.opx.Evaluate(_entity, null); }

    public void PushToFront(bool enable) {
        if (enable) {
            entity.components.sprite.SetLayerOverride(AnimationLayer.FrontCloset);
        } else {
            entity.components.sprite.ClearLayerOverride();
        }
    }

    public static string GetMeterDescription(EntityTemplate config) {
        UnitConfig unit = config.unit;
        if (unit == null) {
            Logger.Error($"Missing unit component on: {config.template}");
            return null;
        }
        if (config.closet.IsMeter()) {
            UtilityProvidedPair meterUtil = config.closet.GetMeterUtility();
            float rate = meterUtil.provides.Evaluate();
            return Loc.Get(unit.locdesc, new object[] { "num", rate });
        } else {
            return Loc.Get(unit.locdesc);
        }
    }

    public bool ProvidesUtilityOfType(RangeType type) {
        var provides = this.config.provides;
        if (provides == null)
            return false;

        for (int n = 0, end = provides.Count; n < end; ++n) {
            if (provides[n].type == type) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A compressor lays HVAC pipe across the whole free run of floor it stands on.
    /// </summary>
    public void OnAfterClosetPlaced() {
        ClosetConfig.SpecialAction  full    = this.config.special;
        if (full == ClosetConfig.SpecialAction.Compressor) {
            Board.RangeUtil.FloorPaintingResult result = Board.RangeUtil.CanPaintWholeFloor(RangeType.UtilHVAC, entity.components.placement.GetGridPosition());
            if (result.success) {
                GridPos      dirt   = result.left.pos;
                do {
                    Game.ctx.sim.infra.DoPlacePipe(RangeType.UtilHVAC, dirt);
                } while (dirt.x++ != result.right.pos.x);
            }
        }
    }
}
}
