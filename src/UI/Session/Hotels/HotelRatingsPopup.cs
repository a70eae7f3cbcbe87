namespace Game.UI.Session.Hotels {

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Code.Music;
using global::Game.Services;
using global::Game.Session.Entities;
using global::Game.Session.Entities.Data;
using global::Game.Session.Sim;
using global::Game.UI.Popups;
using global::Game.UI.Session.Ada;
using global::Game.Util;
using MideTra.Math;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Popup listing recent guest reviews, filtered by the positive and negative toggles and capped at
/// 50 entries.
/// </summary>
public class HotelRatingsPopup : BasePopup {
  public HotelRatingsPopup() {
  }

  protected override bool _dontHide {
    get { return true; }
  }

  protected override GameObject CreateAndAttachGameObject() {
    return UIUtil.MakeUIPrefab(UIPrefab.HotelRatingsPopup, UIUtil.FindCanvas(), 0, 0);
  }

  protected override void InitializeGameObject() {
    var allratings = Game.ctx.sim.hotel.data.allratings;
    UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(this.Close);

    var rateval = allratings.recent.percent;
    UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("ui.hotelratings.desc",
                                         "count", allratings.recent.total,
                                         "percent", Loc.Percentage(rateval));

    // Set all the checkbox/toggle callbacks then call once to refresh including the activation of the
    // callback functions for the buttons - which must be registered during Init, not at hot-click time.
    GetToggle(true).onValueChanged.SetListener(this.FilterAndRefreshReviews);
    GetToggle(false).onValueChanged.SetListener(this.FilterAndRefreshReviews);
    FilterAndRefreshReviews();

    UIUtil.SetScrollRectElasticity(UIUtil.GetChild(_go, "Panel/Scroll View"));
    Game.instance.ReclaimMemoryAsync(false);
  }

  protected override void ReleaseGameObject() {
  }

  // ====================================================
  //  Checkbox-related functionality
  // ----------------------------------------------------

  private Toggle GetToggle(bool pos) {
    var togname = pos ? "Panel/Toggle Pos" : "Panel/Toggle Neg";
    return UIUtil.GetChild(_go, togname).GetComponent<Toggle>();
  }

  private void FilterAndRefreshReviews(bool ignore = false) {
    this._showpos = GetToggle(true).isOn;
    this._showneg = GetToggle(false).isOn;
    ProduceGuestReviews();
  }

  // This is way too big to stack-allocate, so we leave it as a singleton so it stays persistent.
  private static StringBuilder _sb = new StringBuilder(16 * 1024);
  /// <summary>
  /// Both filters start on, so the first refresh in InitializeGameObject shows every review before
  /// the toggles are read.
  /// </summary>
  private bool _showpos = true;
  private bool _showneg = true;

  // ====================================================
  //  Review retrieval/filtering-related functionality
  // ----------------------------------------------------

  private static MideTra.Math.Xorshift s_rng = new MideTra.Math.Xorshift();
  private const float RANDOM_THOUGHT_THRESHOLD = 0.1f;

  private void ProduceGuestReviews() {
    // The builder is static and shared, so it is emptied before each rebuild.
    _sb.Length = 0;
    var allratings = Game.ctx.sim.hotel.data.allratings;
    // The empty message appears only when neither day has any ratings at all; if filters hide
    // every review, the text is blank instead.
    if (allratings.rtstoday.Count == 0 && allratings.rtsyesterday.Count == 0) {
      _sb.Append(Loc.Get("ui.hotelratings.empty"));
    } else {
      int count = 0;
      int maxEntries = 50;
      // The total counts both lists before the filters and null-name skips, so the elided line
      // reports the raw number of ratings.
      int totalEntries = allratings.rtstoday.Count + allratings.rtsyesterday.Count;
      // Today is filled before yesterday, and the shared count carries over, so yesterday only
      // gets what remains of the 50 slots.
      CollateAndMakeEntries(_sb, allratings.rtstoday, true, totalEntries, maxEntries, ref count);
      CollateAndMakeEntries(_sb, allratings.rtsyesterday, false, totalEntries, maxEntries, ref count);
    }

    var tm = UIUtil.GetTextMesh(_go, "Panel/Scroll View/Contents/Text");
    tm.text = _sb.ToStringAndReset();
  }

  private void CollateAndMakeEntries(StringBuilder sb, List<HotelManager.RoomThoughts> rtslist, bool today,
          int total, int max, ref int count) {
    // Walks the list backwards so the newest entries are shown first.
    for (int m = rtslist.Count - 1; m >= 0; --m) {
      if (count >= max) {
        break;
      }

      HotelManager.RoomThoughts rts = rtslist[m];
      if (rts.name == null) {
        continue;
      }

      var satisfied = HotelManager.AllRatings.WasPeepSatisfiedWithStay(rts.score);
      if ((satisfied && !_showpos) || (!satisfied && !_showneg)) {
        continue;
      }

      var customerthoughts = ProduceThoughts(rts);

      var customername = rts.name;
      var icon = Loc.Get(satisfied ? "ui.hotelratings.review.p" : "ui.hotelratings.review.n");
      sb.Append(Loc.Get("ui.hotelratings.feedbackline", "icon", icon, "name", customername, "text", customerthoughts));
      ++count;
      // Equality rather than ">=" makes the elided notice print exactly once, at the moment the
      // cap is reached.
      if (count == max) {
        sb.AppendLine(Loc.Get("ui.hotelratings.elided", "max", max, "total", total));
      }
    }
  }

  /// <summary>
  /// Seeding from the source id makes the same review yield the same text on every refresh, so
  /// toggling filters does not reshuffle thoughts.
  /// </summary>
  private static string ProduceThoughts(HotelManager.RoomThoughts rts) {
    s_rng.Init(rts.GetSourceId());
    float randthrow = s_rng.GenerateFloat();
    // About one review in ten gets a random hotel thought instead of its recorded ones, if a
    // localized one exists.
    if (randthrow < RANDOM_THOUGHT_THRESHOLD) {
      string thought = Loc.PeepThoughtHotelOrNull(PeepThought.HotelRandom, s_rng);
      if (thought != null) {
        return thought;
      }
    }

    string sep = Loc.Get("peep.hotelthought.separator");
    IEnumerable<string> collated = rts.ths.Select(
            delegate (PeepThought thought) { return Loc.PeepThoughtHotelOrNull(thought, s_rng); } );
    // Thoughts with no localized hotel text are dropped; if none remain, the result is an empty
    // string.
    IEnumerable<string> filtered = collated.Where(s => s != null);
    return String.Join(sep, filtered.ToArray());
  }
}

}
