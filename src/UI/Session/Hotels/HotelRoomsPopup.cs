namespace Game.UI.Session.Hotels {
using Assets.Code.Music;
using global::Game.Services;
using global::Game.Services.Settings;
using global::Game.Session.Entities;
using global::Game.Session.Sim;
using global::Game.UI.MouseOvers;
using global::Game.UI.Popups;
using global::Game.UI.Session.Ada;
using global::Game.Util;
using MideTra.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Popup for hotel rooms: a details view of ratings and stats, and a slider view for the global and
/// per-category price multipliers.
/// </summary>
public class HotelRoomsPopup : BasePopup {
  public HotelRoomsPopup() {
  }

  protected override bool _dontHide {
    get { return true; }
  }

  protected override GameObject CreateAndAttachGameObject() {
    return UIUtil.MakeUIPrefab(UIPrefab.HotelRoomsPopup, UIUtil.FindCanvas(), 0, 0);
  }

  protected override void InitializeGameObject() {
    // Registered here and unregistered in ReleaseGameObject; the registration must stay paired
    // with that release.
    Game.serv.mouseovers.Register(MouseOverType.TextMouseoverHotels, new TextMouseoverHotels());

    var stats = Game.ctx.sim.hotel.GenerateAllStats();
    int dailyexpected = Game.ctx.sim.hotel.data.dailyrevs.todayexpected;

    UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(this.Close);

    UIUtil.GetButton(GetLeftPanelSliders(), "More Button").onClick.SetListener(delegate {
      this.SwitchMode(false);
    });
    UIUtil.GetButton(GetLeftPanelSliders(), "Explain Button").onClick.SetListener(delegate {
      this.OnExplainButton(false);
    });

    UIUtil.GetButton(GetLeftPanelDetails(), "More Button").onClick.SetListener(delegate {
      this.SwitchMode(true);
    });
    UIUtil.GetButton(GetLeftPanelDetails(), "Explain Button").onClick.SetListener(delegate {
      this.OnExplainButton(true);
    });
    UIUtil.GetButton(GetLeftPanelDetails(), "Ratings Button").onClick.SetListener(delegate {
      Game.serv.dialogs.AddPopup<HotelRatingsPopup>();
    });

    var allratings = Game.ctx.sim.hotel.data.allratings;
    UIUtil.GetTextMesh(GetLeftPanelDetails(), "Ratings L").text =
            Loc.Get("ui.hotelrooms.details.ratingsleft");
    UIUtil.GetTextMesh(GetLeftPanelDetails(), "Ratings M").text =
            Loc.Get("ui.hotelrooms.details.ratingsmid",
            "recent", Loc.Percentage(allratings.recent.percent),
            "overall", Loc.Percentage(allratings.overall.percent));
    UIUtil.GetTextMesh(GetLeftPanelDetails(), "Ratings R").text =
            Loc.Get("ui.hotelrooms.details.ratingsright",
            "recent", allratings.recent.total,
            "overall", allratings.overall.total);

    UIUtil.GetTextMesh(GetLeftPanelDetails(), "Stats L").text =
            Loc.Get("ui.hotelrooms.details.statsleft");
    UIUtil.GetTextMesh(GetLeftPanelDetails(), "Stats R").text =
            Loc.Get("ui.hotelrooms.details.statsright",
            "total", stats.GetTotalRooms(),
            "clean", stats.GetTotalClean(),
            "booked", stats.GetTotalOccupied(),
            "money", Loc.Money(dailyexpected));

    // Main slider
    var mainslider = GetGlobalSlider();
    mainslider.onValueChanged.SetListener(this.OnGlobalSliderUpdated);
    // The listener is attached before the value is set, so setting it also writes the multiplier
    // back and refreshes the labels, before any cards exist.
    mainslider.SetRangedValue(Game.ctx.sim.hotel.data.globalroommultiplier,
                                                      HotelManager.ROOM_MULTIPLIER_RANGE);

    GameObject cardcon = GetCardContainer();
    // Clears stale cards from a previous showing; the index i below relies on the container
    // holding only the new cards.
    UIUtil.DestroyAllChildren(cardcon.transform);

    int i = 0;
    foreach (var cat in stats.allcategories.Values) {
      // The card index selects which child image is shown, so the image order follows the category
      // enumeration order.
      this.CreateCard(cardcon, cat, i++);
    }
    UIUtil.RepositionScrolledContainerEntries(cardcon);
    UIUtil.SetScrollRectElasticity(cardcon.transform.parent.gameObject);

    // Needed once the cards exist, because the earlier slider-triggered refresh ran with an empty
    // container.
    this.RefreshAllNightlyRateLabels();
    // The popup always opens in the details view, whatever mode it was in when last closed.
    this.SwitchMode(false);

    Game.instance.ReclaimMemoryAsync(false);
  }

  protected override void ReleaseGameObject() {
    UIUtil.DestroyAllChildren(GetCardContainer());
    Game.serv.mouseovers.Unregister(MouseOverType.TextMouseoverHotels);
  }

  public override void OnDeactivated() {
    base.OnDeactivated();
  }

  private GameObject GetLeftPanelDetails() {
    return UIUtil.GetChild(_go, "Panel/Left Panel Details");
  }

  private GameObject GetLeftPanelSliders() {
    return UIUtil.GetChild(_go, "Panel/Left Panel Sliders");
  }

  private Slider GetGlobalSlider() {
    return UIUtil.GetUIComp<Slider>(GetLeftPanelSliders(), "Global Slider/Slider");
  }

  private GameObject GetCardContainer() {
    return UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
  }

  private GameObject GetCardSliderPanel(GameObject card) {
    return UIUtil.GetChild(card, "Panel Slider");
  }

  private GameObject GetCardStatsPanel(GameObject card) {
    return UIUtil.GetChild(card, "Panel Stats");
  }

  private Slider GetCardSlider(GameObject card) {
    return UIUtil.GetUIComp<Slider>(GetCardSliderPanel(card), "Slider/Slider");
  }

  private void OnGlobalSliderUpdated(float ignore) {
    var slider = GetGlobalSlider();
    float mfloat = slider.GetRangedValue(HotelManager.ROOM_MULTIPLIER_RANGE);
    Game.ctx.sim.hotel.data.globalroommultiplier = mfloat;
    RefreshAllNightlyRateLabels();
  }

  private void OnCardSliderUpdated(GameObject card) {
    var slider = GetCardSlider(card);
    var cc = card.GetComponent<CardContext>();
    float mfloat = slider.GetRangedValue(HotelManager.ROOM_MULTIPLIER_RANGE);
    // The multiplier is stored per room definition, so every card for the same definition shares
    // one value.
    Game.ctx.sim.hotel.data.SetRoomCostMultiplier(cc.def, mfloat);
    RefreshAllNightlyRateLabels();
  }

  private void OnExplainButton(bool slidersshowing) {
    AdaReport.Show(AdaReport.DisplayMode.Hotels);
  }

  /// <summary>
  /// Left panel and every card switch together, so the sliders and the stats are never shown at
  /// once.
  /// </summary>
  private void SwitchMode(bool showsliders) {
    GetLeftPanelSliders().SetActive(showsliders);
    GetLeftPanelDetails().SetActive(!showsliders);
    foreach (Transform card in GetCardContainer().transform) {
      GetCardSliderPanel(card.gameObject).SetActive(showsliders);
      GetCardStatsPanel(card.gameObject).SetActive(!showsliders);
    }
  }

  private GameObject CreateCard(GameObject container, HotelManager.HotelStats.Category cat, int i) {
    var def = cat.def;

    GameObject card = UIUtil.MakeUIPrefab(UIPrefab.HotelRoomsCard, container);
    // The component carries the room definition, which the slider and rate refresh need to find
    // the card's category.
    card.AddComponent<CardContext>().def = def;
    UIUtil.GetTextMesh(card, "Name").text = cat.def.GetRoomName();
    UIUtil.GetTextMesh(card, "Count").text = Loc.Get("ui.hotelrooms.card.count", "num", cat.total);
    UIUtil.ShowOnlyNthChild(UIUtil.GetChild(card, "Images"), i);

    // Add handlers
    GameObject goC = GetCardStatsPanel(card);
    GameObject goS = GetCardSliderPanel(card);
    UIUtil.GetButton(goS, "More Button").onClick.SetListener(delegate {
      this.SwitchMode(false);
    });
    UIUtil.GetButton(goC, "More Button").onClick.SetListener(delegate {
      this.SwitchMode(true);
    });

    // Now set values
    UIUtil.GetTextMesh(goC, "Occupancy").text = Loc.Get("ui.hotelrooms.card.occ",
                                            "percent", Loc.Percentage(cat.occupiedrate));
    UIUtil.GetTextMesh(goC, "Cleanness").text = Loc.Get("ui.hotelrooms.card.clean",
                                            "percent", Loc.Percentage(cat.cleanrate));

    var slider = GetCardSlider(card);
    // The value passed in is ignored; the handler rereads the slider so the stored multiplier goes
    // through the same range conversion.
    slider.onValueChanged.SetListener(delegate(float ignore) { this.OnCardSliderUpdated(card); });
    // Set after the listener, so this also stores the current multiplier back and refreshes the
    // labels once per created card.
    slider.SetRangedValue(Game.ctx.sim.hotel.data.GetRoomCostMultiplier(def),
                          HotelManager.ROOM_MULTIPLIER_RANGE);

    return card;
  }

  private void RefreshAllNightlyRateLabels() {
    var slider = GetGlobalSlider();
    float mfloat = slider.GetRangedValue(HotelManager.ROOM_MULTIPLIER_RANGE);
    UIUtil.GetTextMesh(GetLeftPanelSliders(), "Global Slider/Text Right").text = Loc.Percentage(mfloat);

    foreach (Transform casTor in GetCardContainer().transform) {
      GameObject card = casTor.gameObject;
      var cc = card.GetComponent<CardContext>();
      var cardslider = GetCardSlider(card);
      float cardfloat = cardslider.GetRangedValue(HotelManager.ROOM_MULTIPLIER_RANGE);
      UIUtil.GetTextMesh(card, "Panel Slider/Slider/Text Right").text = Loc.Percentage(cardfloat);
      // The rate is computed by the hotel from stored multipliers, so the global slider change
      // updates every card's rate.
      var rate = Game.ctx.sim.hotel.ComputeRoomRate(cc.def);
      UIUtil.GetTextMesh(card, "Rate").text = Loc.Get("ui.hotelrooms.card.rate", "money", Loc.Money(rate));
    }
  }

  public class CardContext : MonoBehaviour {
    public HotelRoomDef def;
  }
}

}
