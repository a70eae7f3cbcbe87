using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;
using System.Text;
using UnityEngine;

namespace Game.UI.Session.Hotels {
  /// <summary>
  /// Reads the booking state from the CardContext on the hovered card, so it only works over
  /// performer list cards.
  /// </summary>
  public class PerformerListMouseOver : BaseMouseOver {
    StringBuilder _sb = new StringBuilder();

    PerformerListPopup.CardContext GetContext() {
      return context.GetComponent<PerformerListPopup.CardContext>();
    }

    protected override GameObject CreateGameObject() {
      return UIUtil.MakeUIPrefab(UIPrefab.HotelPerformerListMouseOver);
    }

    public override void OnDestroy() {
      // Resets the shared builder so a hover cut short cannot leak text into the next one.
      _sb.Length = 0;
      base.OnDestroy();
    }

    public override void RefreshGameObject() {
      var ctx = GetContext();
      var state = ctx.rec.GetBookingState();
      _sb.Append(Services.Loc.Get(state == PerformerRecord.UIState.Locked ? "ui.performerlist.mo.locked" : (state == PerformerRecord.UIState.Booked ? "ui.performerlist.mo.booked" : "ui.performerlist.mo.waiting")));
      UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
    }
  }
}
