using System;
using Game.Services;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.UI.Popups;
using Game.UI.Session.Ada;
using Game.UI.Session.Economy;
using Game.UI.Session.Hotels;
using Game.Systems.Events;
using Game.Util;
using MideTra.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Game.Game;

namespace Game.UI.Session
{
  public class HUDClock : BaseDialog
  {
    private GameObject _clockHourHand;
    private GameObject _clockMinuteHand;
    private GameObject _clockText;
    /// <summary>
    /// The -1 starting values differ from the usual first readings, so the first RefreshStats
    /// normally writes every field instead of skipping it as unchanged.
    /// </summary>
    private Money _lastCash = -1;
    private int _lastLocals = -1;
    private int _lastVisitors = -1;
    private int _lastPrestige = -1;
    private int _lastFavors = -1;

    public HUDClock() : base(true) { }

    /// <summary>
    /// Every listener added here must be removed in OnHide. Otherwise the handlers keep firing
    /// after the dialog's objects are released.
    /// </summary>
    public override void OnShow()
    {
      base.OnShow();
      ctx.clock.onClockTick.Add(OnTimeChange);
      ctx.clock.onPaused.Add(OnPauseChange);
      ctx.sim.prestige.OnPrestigeUpdated.Add(OnPrestigeChange);
      ctx.sim.player.OnCashChange.Add(OnCashChange);
      ctx.sim.player.OnTokenChange.Add(OnTokenChange);
      ctx.sim.hotel.OnRoomCountChanged.Add(OnHotelsChange);
      ctx.sim.hotel.OnRatingsChanged.Add(OnHotelsChange);
      ctx.events.AddListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChange);
    }

    public override void OnHide()
    {
      // Listeners are removed in the reverse order of OnShow.
      ctx.events.RemoveListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChange);
      ctx.sim.hotel.OnRatingsChanged.Remove(OnHotelsChange);
      ctx.sim.hotel.OnRoomCountChanged.Remove(OnHotelsChange);
      ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
      ctx.sim.player.OnCashChange.Remove(OnCashChange);
      ctx.sim.prestige.OnPrestigeUpdated.Remove(OnPrestigeChange);
      ctx.clock.onPaused.Remove(OnPauseChange);
      ctx.clock.onClockTick.Remove(OnTimeChange);
      base.OnHide();
    }

    protected override GameObject CreateGameObject() =>
        UIUtil.MakeUIPrefab(UIPrefab.HUDClock, UIUtil.FindCanvas());

    protected override void InitializeGameObject()
    {
      // Buttons
      UIUtil.GetButton(_go, "MoneyText").onClick.AddListener(() => serv.dialogs.AddPopup(new CashflowPopup()));
      UIUtil.GetButton(_go, "Texts/TextResidents").onClick.AddListener((() => AdaReport.Show(AdaReport.Type.Population)));
      UIUtil.GetButton(_go, "Texts/TextVisitors").onClick.AddListener(() => AdaReport.Show(AdaReport.Type.Visitors));
      UIUtil.GetButton(_go, "Texts/TextRooms").onClick.AddListener(() => serv.dialogs.AddPopup(new HotelRatingsPopup()));

      UIUtil.GetButton(_go, "LoanButton").onClick.AddListener(OnLoanButton);
      // Disabling the Button component blocks clicks on Save during tutorial scenarios.
      UIUtil.GetButton(_go, "Save").enabled = !ctx.scenario.tutorial;
      UIUtil.GetButton(_go, "Save").onClick.AddListener(() =>
      {
        TimerUtil.RunNextFrame(() => serv.dialogs.AddPopup(new SaveLoadPopup(LoadSaveOperation.Save)));
      });
      UIUtil.GetButton(_go, "Options").onClick.AddListener(() =>
      {
        TimerUtil.RunNextFrame(() => serv.dialogs.AddPopup(new OptionsPopup()));
      });
      UIUtil.GetButton(_go, "Quit").onClick.AddListener(OnQuitClick);
      UIUtil.GetButton(_go, "RatingsTextBuzz").onClick.AddListener(ctx.sim.goldenage.TryShowPopup);
      UIUtil.GetButton(_go, "RatingsTextFavors").onClick.AddListener(ctx.sim.consultants.ShowPopup);
      UIUtil.GetButton(_go, "SpeedButton1").onClick.AddListener(ctx.clock.ToggleSpeedPaused);
      UIUtil.GetButton(_go, "SpeedButton2").onClick.AddListener(ctx.clock.SetSpeedNormal);
      UIUtil.GetButton(_go, "SpeedButton3").onClick.AddListener(ctx.clock.SetSpeedFast);
      _clockHourHand = UIUtil.GetChild(_go, "Clock/ClockHandSmall");
      _clockMinuteHand = UIUtil.GetChild(_go, "Clock/ClockHandLarge");
      _clockText = UIUtil.GetChild(_go, "Clock/TimeText");

      // Pulsing buttons for Favors and Buzz
      UIUtil.GetChild(_go, "RatingsTextBuzz").AddComponent<HUDClockPulse>();
      UIUtil.GetChild(_go, "RatingsTextFavors").AddComponent<HUDClockPulse>();

      serv.mouseovers.Register(MouseOverType.MainHudRibbonButton, new MainHudMouseover());

      // Passing true forces the time text to be written on creation, not only on the next
      // whole-unit tick.
      RefreshTimeDisplay(true);
      RefreshStats();
      RefreshHotelRooms();
    }

    protected override void ReleaseGameObject()
    {
      serv.mouseovers.Unregister(MouseOverType.MainHudRibbonButton);
      _clockText = null;
      _clockHourHand = null;
      _clockMinuteHand = null;
      // All buttons, including inactive ones, drop their listeners, which also clears the lambdas
      // added in InitializeGameObject.
      UIUtil.WalkChildren(_go, tr =>
      {
        var b = tr.GetComponent<Button>();
        if (b != null)
          b.onClick.RemoveAllListeners();
      }, recursive: true);
    }

    void OnQuitClick() => ctx.hud.TryAutosaveAndQuit();

    private void OnCashChange(Money before, Money after)
    {
      RefreshStats();
      // The hint fires only when cash crosses from zero or above to below zero, not on every
      // change while it is negative.
      if (before >= 0 && after < 0)
        ctx.hud.onetimehints.MaybeShowHintLoc("ui.outofmoney.hint");
    }

    void OnHotelsChange()
    {
      RefreshHotelRooms();
    }

    void OnTokenChange(TokenType type, int before, int after)
    {
      RefreshStats();
    }

    private void OnTimeChange(float timebefore, float timeafter)
    {
      // Only the whole-number part of the clock time is compared, so the text and stats refresh
      // once per elapsed unit, for example on 3.9 to 4.1 but not on 4.1 to 4.8.
      bool secondChanged = (int)timebefore != (int)timeafter;
      RefreshTimeDisplay(secondChanged);
      if (secondChanged)
        RefreshStats();
    }

    private void OnPauseChange(bool paused)
    {
      UIUtil.GetChild(_go, "Clock/Overlay").SetActive(paused);
    }

    private void OnPrestigeChange()
    {
      RefreshStats();
    }

    private void OnLoanButton()
    {
      ctx.sim.economy.ShowLoansPopup();
    }

    private void OnGoldenAgeChange(GameEvent gev)
    {
      var status = ctx.sim.goldenage.GetStatus();
      RefreshBuzz(status);
    }

    private void RefreshTimeDisplay(bool secondChanged)
    {
      // The minute and hour fractions run from 0 to 1. For example, minute 15 gives 0.25, and hour
      // 15 gives 3/12 = 0.25.
      float minutePercent = MathUtil.Modulus(ctx.clock.elapsedCalMinutes, 60) / 60;
      float hourPercent = MathUtil.Modulus(ctx.clock.elapsedCalHours, 12) / 12;
      // A positive Z rotation in Unity turns counterclockwise, so 360 * (1 - p) makes the hands
      // move clockwise. For example, 0.25 gives 270 degrees, the three o'clock position.
      _clockHourHand.transform.localRotation = Quaternion.Euler(new Vector3(0,0,360 * (1 - hourPercent)));
      _clockMinuteHand.transform.localRotation = Quaternion.Euler(new Vector3(0,0,360 * (1 - minutePercent)));
      if (secondChanged)
      {
        // The hands use a 12-hour face, but the text uses the 24-hour hour of day.
        float hourOfDay = MathUtil.Modulus(ctx.clock.elapsedCalHours, 24);
        _clockText.GetComponent<TextMeshProUGUI>().text = Loc.TimeFromHourOfDay(hourOfDay);
      }
    }

    private void RefreshStats()
    {
      // Money
      Money money = ctx.sim.player.cash;
      // The daily delta is recomputed only when cash changes, so it can lag behind if recurring
      // income changes while cash stays the same.
      if (_lastCash != money) {
        _lastCash = money;
        int delta = (int)ctx.sim.player.history.today.SumRecurring() + ctx.sim.hotel.data.dailyrevs.todayexpected;
        // Zero is excluded before the sign test, so the negative key shows only for real losses.
        // The delta is hidden while any tutorial runs.
        string deltastring = delta != 0 && !serv.tutorial.IsAnyRunning
            ? Loc.Get(delta <= 0 ? "ui.clock.delta.neg" : "ui.clock.delta.pos", "x", Loc.FormatNumber(Math.Abs(delta)))
            : string.Empty;
        UIUtil.GetTextMesh(_go, "MoneyText").text = Loc.FormatNumber((int)money);
        UIUtil.GetTextMesh(_go, "MoneyDeltaText").text = deltastring;
      }

      // Locals
      int locs = ctx.board.peeppos.GetCountLocals();
      if (_lastLocals != locs) {
        _lastLocals = locs;
        UIUtil.GetTextMesh(_go, "Texts/TextResidents").text = Loc.Get("ui.clock.pop", "pop", Loc.FormatNumber(locs));
      }

      // Visitors
      int visitors = ctx.board.peeppos.GetCountNonLocals();
      if (_lastVisitors != visitors) {
        _lastVisitors = visitors;
        UIUtil.GetTextMesh(_go, "Texts/TextVisitors").text = Loc.Get("ui.clock.vis", "vis", Loc.FormatNumber(visitors));
      }

      // Prestige
      int prestige = (int)System.Math.Floor(ctx.sim.prestige.GetPrestigeCurrent());
      if (_lastPrestige != prestige) {
        _lastPrestige = prestige;
        // Prestige at zero or below is drawn at half alpha.
        UIUtil.GetTextMesh(_go, "Texts/TextPrestige").text = WrapWithAlpha(prestige > 0, Loc.Get("ui.withicon.prestige", "x", prestige));
      }

      RefreshFavors();
      RefreshBuzz(ctx.sim.goldenage.GetStatus());
    }

    private void RefreshFavors()
    {
      int favors = ctx.sim.player.GetTokens(TokenType.Favors);
      if (_lastFavors != favors) {
        _lastFavors = favors;
        bool ready = ctx.sim.consultants.GetNextUpgradeCost() <= favors;
        var text = UIUtil.GetTextMesh(_go, "RatingsTextFavors");
        text.text = WrapWithAlpha(favors > 0, Loc.Get("ui.clock.favors", "x", Loc.FormatNumber(favors)));
        text.gameObject.GetComponent<HUDClockPulse>().Show(ready);
      }
    }

    private void RefreshBuzz(GoldenAgeStatus status)
    {
      // Golden Age
      int buzz = ctx.sim.player.GetTokens(TokenType.Buzz);
      bool buzzvalid = buzz > 0;
      string buzzstring = string.Empty;
      bool pulse = false;
      switch (status)
      {
        // An active golden age shows at full alpha even with zero buzz, because it displays the
        // remaining time.
        case GoldenAgeStatus.Active:
          buzzvalid = true;
          // This divides sim seconds by SIM_SECONDS_PER_CALENDAR_MINUTE, so the value passed to
          // TimeSpanMinutes is in calendar minutes.
          float secs = ctx.sim.goldenage.SimSecondsLeftUntilEndOfAge() / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
          buzzstring = Loc.Get("ui.clock.buzztimer", "x", Loc.TimeSpanMinutes(secs));
          break;
        case GoldenAgeStatus.Available:
          pulse = true;
          buzzstring = Loc.Get("ui.clock.buzz", "x", Loc.FormatNumber(buzz));
          break;
        case GoldenAgeStatus.None:
          buzzstring = Loc.Get("ui.clock.buzz", "x", Loc.FormatNumber(buzz));
          break;
        default:
          Logger.Error("Unexpected status: " + status);
          break;
      }
      var text = UIUtil.GetTextMesh(_go, "RatingsTextBuzz");
      text.text = WrapWithAlpha(buzzvalid, buzzstring);
      text.gameObject.GetComponent<HUDClockPulse>().Show(pulse);
    }

    /// <summary>
    /// When the test is false, the text is prefixed with a half-alpha tag to mark the value as
    /// inactive.
    /// </summary>
    private string WrapWithAlpha(bool testvalue, string s) =>
        testvalue ? s : TextUtil.PrependTag("alpha=.5", s);

    private void RefreshHotelRooms()
    {
      GameObject text = UIUtil.GetChild(_go, "Texts/TextRooms");
      GameObject pad = UIUtil.GetChild(_go, "Texts/PaddingRooms");
      // The rooms rating and its padding appear only with EP1 enabled and at least one front desk.
      // They are toggled together so no gap remains when they are hidden.
      if (settings.isEP1Enabled() && ctx.sim.hotel.HasAnyFrontDesk)
      {
        text.SetActive(true);
        pad.SetActive(true);
        float r = ctx.sim.hotel.data.allratings.recent.percent;
        text.GetComponent<TextMeshProUGUI>().text = Loc.Get("ui.clock.rooms", "x", Loc.Percentage(r));
      }
      else
      {
        text.SetActive(false);
        pad.SetActive(false);
      }
    }
  }


  public class MainHudMouseover : BaseMouseOver
  {
    protected override GameObject CreateGameObject() =>
        UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonMouseOver);

    public override void RefreshGameObject()
    {
      var context = this.context;
      var cfx = context.GetComponent<HUDClockButtonContext>();
      // A hovered object without a context, or one typed None, closes the mouseover instead of
      // showing an empty box.
      if (cfx == null || cfx.type == HUDClockButtonContext.ButtonType.None) {
        serv.mouseovers.OnMouseOut(MouseOverType.MainHudRibbonButton);
      } else {
        UIUtil.GetTextMesh(go, "Text").text = cfx.Explain();
      }
    }
  }


  class HUDClockPulse : MonoBehaviour, IPointerClickHandler
  {
    public Color colorDefault = Color.white;
    public Color colorHighlight = BaseDialog.NewButtonColor;

    public bool clicked { get; private set; }
    public bool showing { get; private set; }

    public void OnPointerClick(PointerEventData eventData)
    {
      clicked = true;
      Hide();
    }

    /// <summary>
    /// A click suppresses the pulse until a later Show(false) clears the clicked flag. After that,
    /// the next Show(true) can pulse again.
    /// </summary>
    public void Show(bool show)
    {
      // Don't flash this during tutorials, it just distracts the player
      if (show && serv.tutorial.IsAnyRunning)
        return;
      if (!show)
      {
        clicked = false;
        SetTextColor(colorDefault);
      }
      showing = show && !clicked;
    }

    public void Hide()
    {
      // The default color is restored here, because Update stops touching the color once showing
      // is false.
      showing = false;
      SetTextColor(colorDefault);
    }

    private void Update()
    {
      if (!showing)
        return;
      // Squaring the sine keeps the blend in the range 0 to 1 and repeats every pi seconds. Real
      // time is used, so the pulse continues while the game is paused.
      float funkyAlpha = (float)Math.Sin(Time.realtimeSinceStartup);
      var color = Color.Lerp(colorDefault, colorHighlight, funkyAlpha * funkyAlpha);
      SetTextColor(color);
    }

    private void SetTextColor(Color c) => gameObject.GetComponent<TextMeshProUGUI>().color = c;
  }

  public class HUDClockButtonContext : MonoBehaviour
  {
    public enum ButtonType
    {
      /// <summary>
      /// Unity serializes enum fields as their integer values, so renumbering these values changes
      /// the types already assigned on existing prefabs.
      /// </summary>
      None = 0,
      Cash = 1,
      People = 2,
      Prestige = 3,
      Buzz = 4,
      Rep = 5,
      Favors = 6,
      Loans = 7,
      Rooms = 8,

      Speed0 = 10,
      Speed1 = 11,
      Speed2 = 12,

      Options = 15,
      Save = 16,
      Quit = 17
    }

    public ButtonType type;

    public string Explain()
    {
      switch (type)
      {
        case ButtonType.Cash: return Loc.Get("ui.clock.mo.cash");
        case ButtonType.People: return Loc.Get("ui.clock.mo.people");
        case ButtonType.Prestige: return ExplainPrestige();
        case ButtonType.Buzz: return ExplainBuzz();
        case ButtonType.Rep: return Loc.Get("ui.clock.mo.rep");
        case ButtonType.Favors: return ExplainFavors();
        case ButtonType.Loans: return Loc.Get("ui.clock.mo.loans");
        case ButtonType.Rooms: return ExplainRooms();
        case ButtonType.Speed0: return Loc.Get("ui.clock.mo.speed0");
        case ButtonType.Speed1: return Loc.Get("ui.clock.mo.speed1");
        case ButtonType.Speed2: return Loc.Get("ui.clock.mo.speed2");
        case ButtonType.Options: return Loc.Get("ui.clock.mo.options");
        case ButtonType.Save: return Loc.Get("ui.clock.mo.save");
        case ButtonType.Quit: return Loc.Get("ui.clock.mo.quit");
      }
      Logger.Warning("Unexpected button type: " + type);
      // None and unknown types return null. MainHudMouseover closes on None before calling this.
      return null;
    }

    private string ExplainBuzz() => ctx.sim.goldenage.ExplainCurrentGoldenAgeStatus();

    private string ExplainFavors()
    {
      var f = ctx.sim.player.GetTokens(TokenType.Favors);
      var c = ctx.sim.consultants.GetNextUpgradeCost();
      return Loc.Get("ui.clock.mo.favors", "x", f, "y", c);
    }

    private string ExplainPrestige()
    {
      // The pooled builder must be returned through ProduceValueAndFree on every path.
      var sb = StringBuilderPool.Instance.Allocate();
      var b = ctx.sim.prestige.GetCurrentPrestigeBucket();
      var data = ctx.sim.prestige.data;
      sb.AppendLine(Loc.Get("ui.clock.mo.prestige"));
      sb.AppendLine(Loc.Get("ui.clock.mo.p.pop",
          "num", (int)data.frompopulation,
          "pop", ctx.board.peeppos.GetCountLocals(),
          "nextpop", b.i2));
      sb.AppendLine(Loc.Get("ui.clock.mo.p.tenants", "num", (int)data.fromunits));
      sb.AppendLine(Loc.Get("ui.clock.mo.p.grants", "num", (int)data.fromgrants));
      // The hotel line is omitted when it contributes nothing, and its sign picks the positive or
      // negative wording.
      if (data.fromhotels != 0)
      {
        string hotelstring = data.fromhotels >= 0 ? "ui.clock.mo.p.hotels" : "ui.clock.mo.n.hotels";
        sb.AppendLine(Loc.Get(hotelstring, "num", (int)data.fromhotels));
      }
      // Penalties are floored and then made positive. For example, -2.3 becomes -3 and is shown as
      // 3.
      sb.AppendLine(Loc.Get("ui.clock.mo.p.moveout", "num", (int)Math.Abs(Math.Floor(data.frompenalties))));
      return StringBuilderPool.Instance.ProduceValueAndFree(sb);
    }

    private string ExplainRooms()
    {
      var sb = StringBuilderPool.Instance.Allocate();
      var stats = ctx.sim.hotel.GenerateAllStats();
      var data = ctx.sim.hotel.data;
      sb.AppendLine(Loc.Get("ui.clock.rooms.mo", "total",
          Loc.FormatNumber(stats.GetTotalRooms()), "booked", Loc.FormatNumber(stats.GetTotalOccupied()), "clean",
          Loc.FormatNumber(stats.GetTotalClean()), "recent", Loc.Percentage(data.allratings.recent.percent),
          "overall", Loc.Percentage(data.allratings.overall.percent)));
      return StringBuilderPool.Instance.ProduceValueAndFree(sb);
    }
  }
}
