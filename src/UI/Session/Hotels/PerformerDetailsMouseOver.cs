namespace Game.UI.Session.Hotels {
using global::Game.UI.MouseOvers;
using global::Game.Util;
using global::Game.Services;
using global::Game.Session.Sim;
using MideTra.Utils;
using UnityEngine;
using System.Text;

/// <summary>
/// Tooltip for a performer, showing the booking state, the costs and the requirements.
/// </summary>
public class PerformerDetailsMouseOver : BaseMouseOver {
  // ----------------------------------------------------
  //  Navigation
  // ----------------------------------------------------

  public PerformerDetailsMouseOver(PerformerRecord rec) {
    _rec = rec;
  }

  protected override GameObject CreateGameObject() {
    return UIUtil.MakeUIPrefab(UIPrefab.HotelPerformerListMouseOver);
  }

  /// <summary>
  /// The builder is emptied but kept, because the fields must outlive Destroy and Recreate.
  /// </summary>
  public override void OnDestroy() {
    _rec = null;
    _sb.Length = 0;

    base.OnDestroy();
  }

  // ----------------------------------------------------
  //  Refresh: Do whatever it takes to make this mouseover up to date.
  // ----------------------------------------------------

  public override void RefreshGameObject() {
    // Cleared first in case a previous build was left partial.
    _sb.Length = 0;

    var state = _rec.GetBookingState();
    _sb.AppendLine(Loc.Get(
        state == PerformerRecord.UIState.Locked ? "ui.performerdetails.mo.locked" :
        state == PerformerRecord.UIState.Booked ? "ui.performerdetails.mo.booked" :
        "ui.performerdetails.mo.waiting"), 2);
    _sb.AppendLine();
    _sb.AppendLine(PerformerDetailsPopup.FindEventCosts(_rec));
    _sb.AppendLine(PerformerDetailsPopup.PopulateRequirements(this._rec));

    UIUtil.GetTextMesh(this.go, "Text").text = _sb.ToStringAndReset();
  }

  // ----------------------------------------------------
  //  IVars: Must survive calls to Destroy and Recreate.
  // ----------------------------------------------------

  PerformerRecord _rec;
  StringBuilder _sb = new StringBuilder();
}

}
