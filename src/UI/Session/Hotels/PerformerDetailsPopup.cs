namespace Game.UI.Session.Hotels {

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Code.Music;
using global::Game.Services;
using global::Game.Services.Settings;
using global::Game.Session.Entities;
using global::Game.Session.Entities.Config;
using global::Game.Session.Sim;
using global::Game.UI.Popups;
using global::Game.UI.Session.Ada;
using global::Game.UI.MouseOvers;
using global::Game.Util;
using MideTra.Math;
using MideTra.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail view for one performer record; the ticket multiplier is edited live on the record and
/// rolled back on close unless a room is booked.
/// </summary>
public class PerformerDetailsPopup : BasePopup {
  internal PerformerDetailsPopup(PerformerListPopup.CardContext ctx) : base(true) {
    this._rec = ctx.rec;
    // A snapshot of the multiplier taken before any slider change, for the rollback in
    // ReleaseGameObject.
    this._multipliercopy = this._rec.ticketpricemultiplier;
  }

  protected override bool _dontHide {
    get { return true; }
  }

  protected override GameObject CreateAndAttachGameObject() {
    return UIUtil.MakeUIPrefab(UIPrefab.HotelPerformerDetailsPopup, UIUtil.FindCanvas(), 0, 0);
  }

  protected override void InitializeGameObject() {
    UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(this.Close);
    UIUtil.GetButton(_go, "Panel/Buttons/Back Button").onClick.SetListener(this.Close);
    UIUtil.GetButton(_go, "Panel/Buttons/Ok Button").onClick.SetListener(this.OnContinue);

    this._theslider = UIUtil.GetUIComp<Slider>(_go, "Panel/Details/Slider/Slider");
    // Setting the value before attaching the listener avoids writing to the record during setup.
    this._theslider.SetRangedValue(this._rec.ticketpricemultiplier, PerformerRecord.MULTIPLIER_RANGE);
    this._theslider.onValueChanged.SetListener(this.OnSliderChanged);

    this.RefreshContents();

    // Safe to call here. Defaults to closed unless we successfully redisplay something.
    Game.serv.mouseovers.Register(MouseOverType.TextMouseoverHotels, new TextMouseoverHotels());
    Game.serv.mouseovers.Register(MouseOverType.PerformerDetailsMouseover,
                                  new PerformerDetailsMouseOver(this._rec));
  }

  protected override void ReleaseGameObject() {
    // This is suuuuper lazy and gross but it means I don't have to add
    // a bunch of member variables to the cards just to pass this value through popup creation.
    // Back Button gets to call this, too, unfortunately
    if (this._multipliercopy.HasValue) {
      this._rec.ticketpricemultiplier = this._multipliercopy.Value;
    }
    this._rec = null;

    Game.serv.mouseovers.Unregister(MouseOverType.PerformerDetailsMouseover);
    Game.serv.mouseovers.Unregister(MouseOverType.TextMouseoverHotels);
  }

  // ====================================================
  //  Slider functionality
  // ----------------------------------------------------

  private void OnSliderChanged(float newvalue) {
    this._rec.ticketpricemultiplier = this._theslider.GetRangedValue(PerformerRecord.MULTIPLIER_RANGE);
    this.RefreshContents();
  }

  // ====================================================
  //  Navigation
  // ----------------------------------------------------

  private void OnContinue() {
    Game.serv.dialogs.AddPopup(new PerformerRoomPopup(_rec, this.OnRoomSelection));
  }

  // ====================================================
  //  Room selection
  //
  //  If we're here, close our own popup and pop the parent list as well because it is
  //  invalidated by this operation.
  // ----------------------------------------------------

  private void OnRoomSelection(Entity room) {
    // This is no longer necessary
    this._multipliercopy = null;

    Game.ctx.sim.eventspaces.BookPerformerAndAssignToRoom(this._rec, room);

    Game.serv.audio.PlayUISFX(_rec.def.IsEntertainer() ? UIEffectType.UIEffectBackgroundBookEntertainer :
                              UIEffectType.UIEffectBackgroundBookDJ);

    // Two pops: first this popup, then the performer list beneath it, whose contents the booking
    // makes stale.
    Game.serv.dialogs.RemoveTopPopup(); // Remove this popup
    Game.serv.dialogs.RemoveTopPopup(); // Remove Performer List (can't call Close() on it)
  }

  // ====================================================
  //  Bits of rendering common to our parent as well
  // ----------------------------------------------------

  private void RefreshContents() {
    RandomRange pr = this._rec.GetPeepRangeEffective();
    Money rev = this._rec.GetPeepTicketRev();

    var state = _rec.GetBookingState();
    // The price slider shows only while the performer is available; a booked performer hides the
    // OK button entirely.
    bool showslider = state == PerformerRecord.UIState.Available;
    bool showxs = state == PerformerRecord.UIState.Booked;

    UIUtil.GetTextMesh(_go, "Panel/Name").text = _rec.name;
    UIUtil.GetTextMesh(_go, "Panel/Icon").text = Loc.Get(
        state == PerformerRecord.UIState.Locked ? "ui.performerlist.icon.locked" :
        state == PerformerRecord.UIState.Booked ? "ui.performerlist.icon.booked" :
        "ui.performerlist.icon.waiting");

    string onestringcosts = FindEventCosts(this._rec);
    string onestringreqs = Loc.Get("ui.performerdetails.reqsheader") + PopulateRequirements(this._rec);

    string onestringwhen = FindEventTime(this._rec);
    UIUtil.GetTextMesh(_go, "Panel/Available").text = _rec.category + "\n" + onestringwhen;
    UIUtil.GetTextMesh(_go, "Panel/Cost").text = onestringcosts;

    String str = Loc.Get("ui.performerdetails.tickets", "price", Loc.Money(rev)) + "\n" +
                 Loc.Get("ui.performerdetails.attendance", "min", pr.from, "max", pr.to) + "\n" +
                 Loc.Get("ui.performerdetails.attendancecash", "min", Loc.Money((int)rev * pr.from),
                         "max", Loc.Money((int)rev * pr.to));
    UIUtil.GetTextMesh(_go, "Panel/Details/Attendees").text = str;

    string percent = Loc.Percentage(this._rec.ticketpricemultiplier);
    UIUtil.GetTextMesh(_go, "Panel/Details/Slider/Text Right").text = percent;

    UIUtil.GetTextMesh(_go, "Panel/Scroll View/Contents/Reqs").text = onestringreqs;
    UIUtil.ShowOnlyNthChild(UIUtil.GetChild(_go, "Panel/Images"), this._rec.GetUIImageIndex());

    UIUtil.GetChild(_go, "Panel/Details/Slider").SetActive(showslider);
    UIUtil.GetChild(_go, "Panel/Buttons/Ok Button").SetActive(!showxs);
    // A locked performer still shows OK but cannot press it.
    UIUtil.GetButton(_go, "Panel/Buttons/Ok Button").interactable = showslider;

    UIUtil.SetScrollRectElasticity(UIUtil.GetChild(_go, "Panel/Scroll View"));
  }

  internal static string FindEventTime(PerformerRecord rec) {
    var state = rec.GetBookingState();
    bool showxs = state == PerformerRecord.UIState.Booked;
    if (showxs) {
      // Clamped so an event day already past shows zero days rather than a negative count.
      int days = Math.Max(0, rec.eventday - Game.ctx.clock.currentDayNumber);
      return Loc.GetPluralized("ui.performertime.scheduledday", days, "num", days);
    } else {
      return Loc.GetPluralized("ui.performertime.futureday", rec.def.daysinadvance, "num", rec.def.daysinadvance);
    }
  }

  internal static string FindEventCosts(PerformerRecord rec) {
    var sb = StringBuilderPool.Instance.Allocate();

    sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(rec.cashcost));
    // Token costs are optional; a null list gives only the cash line.
    if (rec.def.tokencosts != null) {
      foreach (var tc in rec.def.tokencosts) {
        sb.AppendLine(FeedbackUtil.MakeTokenCostFeedbackString(tc.token, tc.GetCostRounded()));
      }
    }

    return StringBuilderPool.Instance.ProduceValueAndFree(sb);
  }

  internal static string PopulateRequirements(PerformerRecord rec) {
    StringBuilder sb = StringBuilderPool.Instance.Allocate();
    FeedbackUtil.PopulateGameStateRequirements(rec.def.reqs, sb);

    sb.AppendLine();
    sb.AppendLine(Loc.Get("ui.performerdetails.spacereq"));
    foreach (string s in rec.def.eventspaces) {
      EntityTemplate et = Game.ctx.entityman.FindTemplate(s);
      var isexistent = rec.IsAnyEventSpaceOfThisTypeReady(s);
      string icon = Loc.Get(isexistent ? "ui.icon.check" : "ui.icon.dash");
      sb.AppendLine(Loc.Get("ui.iconline", "icon", icon, "text", et.unit.GetLocalizedNameOrCategory()));
    }

    sb.AppendLine();
    sb.AppendLine(Loc.Get("ui.performerdetails.roomreq"));
    foreach (string s in rec.def.roomtemplates) {
      EntityTemplate et = Game.ctx.entityman.FindTemplate(s);
      var rooms = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(s);
      // A room requirement counts as met if at least one entity of that template exists; a null
      // cache counts as none.
      var isexistent = rooms != null && rooms.Count > 0;
      string icon = Loc.Get(isexistent ? "ui.icon.check" : "ui.icon.dash");
      sb.AppendLine(Loc.Get("ui.iconline", "icon", icon, "text", et.unit.GetLocalizedNameOrCategory()));
    }

    return StringBuilderPool.Instance.ProduceValueAndFree(sb);
  }

  // ====================================================
  //  Ivars
  // ----------------------------------------------------

  private PerformerRecord _rec;
  private float? _multipliercopy;
  private Slider _theslider;
}

}
