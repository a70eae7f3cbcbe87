using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MideTra.Math;
using Game.Util;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.Systems.Events;
using Game.UI.Session.HUD;
using Game.UI.Session.Economy;

namespace Game.Session.Sim
{
#region EconomyManager

public class RentMultipliers
{
   public enum Type { None, Offices, Apartments, Restaurants, Retail, TOTAL };

   public static readonly FloatRange RANGE = new FloatRange { from = 0f, to = 2f };
   
   public const int UNLOCK_HOURS = 48;
   
   public float unlockTime;
   public List<float> multipliers = new List<float>();

   public RentMultipliers()
   {
      // Every type starts at a neutral multiplier of 1, indexed by the enum value.
      ListUtil.Add(multipliers, 1f, (int)Type.TOTAL);
   }

   public bool Locked { get { return Game.ctx.clock.elapsedSimSeconds < unlockTime; } }
   /// <summary>
   /// Unlock time is measured in sim seconds, so it is 48 calendar hours of game time, not wall
   /// time.
   /// </summary>
   public void Lock() { unlockTime = Game.ctx.clock.elapsedSimSeconds + UNLOCK_HOURS * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR; }

   public float Get(Type type) { return ListUtil.GetWithAutofill(multipliers, (int)type, 1f); }
   public void Set(Type type, float value) { ListUtil.SetWithAutofill(multipliers, (int)type, value, 1f); }
   public void CopyTo(RentMultipliers destination)
   {
      destination.unlockTime = this.unlockTime;
      // The loop includes Type.TOTAL, so the destination list grows to TOTAL+1 entries. Set
      // autofills any gaps with 1.
      for (var i = Type.None; i <= Type.TOTAL; i++) destination.Set(i, this.Get(i));
   }

   public static Type FindTypeForEntity(Entity e)
   {
      // The checks run in priority order: an entity with both office and residence config is
      // treated as Offices.
      if (e.config.office != null) return Type.Offices;
      if (e.config.residence != null) return Type.Apartments;
      if (e.config.service != null)
      {
         if (e.config.service.servicetype == ScoringType.Restaurant) return Type.Restaurants;
         if (e.config.service.servicetype == ScoringType.Retail) return Type.Retail;
      }

      // Rents do not apply to anything else (such as destinations)
      return Type.None;
   }
}

/// <summary>
/// Contains all the states that need to be saved and loaded
/// </summary>
public class EconomyState
{
   public List<ActiveLoan> loans = new List<ActiveLoan>();

   public CityEconomy econ = new CityEconomy();
	public RentMultipliers multipliers = new RentMultipliers();
}

public class EconomyManager : SubManager<SimManager>, ISaveLoadProvider
{
   private SimManager _manager;

   private EconomySettings settings => Game.serv.globals.settings.economy;

   // ---- Persisted state ----
   private EconomyState _data = new EconomyState();
      
   // ---- Public event properties ----
   public MideTra.Util.Listeners<string> OnLoanChange; // Created in Initialize so it's not null after that
               
   private static readonly string HINT_KEY = "_daily_budget";

   // ---- Thresholds used for reporting economy state ----
   public const float ECON_HIGH_THRESHOLD = 0.4f;
   public const float ECON_LOW_THRESHOLD = -0.4f;
	
   // ---- Initialization and cleanup ----

   public void Initialize(SimManager manager)
   {
      OnLoanChange = new MideTra.Util.Listeners<string>();

      _manager = manager;

      _manager.player.OnHistoryChange.Add(OnDailyHistoryChanged);

      Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnNewGame);
   }

   public void Release()
   {
      Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnNewGame);

		_manager.player.OnHistoryChange.Remove(OnDailyHistoryChanged);

      _manager = null;
      
      OnLoanChange.Clear();
   }
   
   // ---- Sim processing ----

   public void DoHourlyUpdate()
   {
      UpdateCityEconomy();
   }


   // ---- Core API ----

   public IRandom GetRng() { return _manager.player.GetRng("economy"); }

   #region Public UI API

   // Show the loans popup
   public void ShowLoansPopup() { if (!(Game.serv.dialogs.TopPopupUnsafe is LoansPopup)) Game.serv.dialogs.AddPopup(new LoansPopup()); }

   // Hide the loans popup
   public void HideLoansPopup() { if (Game.serv.dialogs.TopPopupUnsafe is LoansPopup) Game.serv.dialogs.RemoveTopPopup(); }

   public bool IsDailyBudgetEnabled()
   {
      // The daily budget setting is stored as a one-time hint flag with inverted meaning: "shown"
      // means disabled.
      return !Game.ctx.hud.onetimehints.WasHintShownAlready(HINT_KEY);
   }

   public void SetDailyBudgetEnabled(bool enabled)
   {
      // enabled is inverted here for the same reason.
      Game.ctx.hud.onetimehints.SetHintShownForSession(HINT_KEY, !enabled);
   }

   // Show the daily budget popup if necessary
   public void OnDailyHistoryChanged()
   {
      var hud = Util.UIUtil.FindCanvas();
      bool hudIsVisible = hud.GetComponent<Canvas>().enabled;
      // The popup is only pushed while the HUD canvas is visible and no tutorial is running, so a
      // day that passes under these conditions never shows its budget.
      if (hudIsVisible && IsDailyBudgetEnabled() && !Game.serv.tutorial.IsAnyRunning)
      {
         Game.serv.dialogs.AddPopup(new BudgetPopup());
      }
   }
   
#endregion // Public UI API
   
   
   #region Loans

   // It's unsafe to allow a "popup" UI access to this UnsafeCollection since popups don't close when things change around
   public List<ActiveLoan> GetActiveLoansUnsafe() { return _data.loans; }
   // There shouldn't ever be many loans, probably not more than 3 at most so we can afford linear iteration.
   public ActiveLoan FindActiveLoan(string id) { return _data.loans.Find(loan => loan.id == id); }

   public List<LoanDefinition> GetLoanDefinitions() { return Game.serv.globals.settings.economy.loans; }
   public LoanDefinition FindLoanDefinition(string id) { return GetLoanDefinitions().Find(def => def.id == id); }

   public int GetLoanCap() { return (int)settings.maxactiveloans.Evaluate(); }
   public bool IsAtLoanCap() { return _data.loans.Count >= GetLoanCap(); }
   public bool IsLoanActive(LoanDefinition def) { return FindActiveLoan(def.id) != null; }
   /// <summary>
   /// A loan is available only when the cap is not reached and the definition is both runnable and
   /// visible. Whether it is already active is checked separately in AcceptLoan.
   /// </summary>
   public bool IsLoanAvailable(LoanDefinition def) { return !(IsAtLoanCap() || !def.IsRunnable() || !def.IsVisible()); }

   public bool AcceptLoan(string id)
   {
      var def = FindLoanDefinition(id);
      if (def == null || !IsLoanAvailable(def))
      {
         Logger.Warning("Loan is not available! " + (def != null ? def.id : "null"));
         return false;
      }

      if (IsLoanActive(def))
      {
         Logger.Warning("Loan already active, should not be double activated! " + def.id);
         return false;
      }

      // The loan is recorded before the money is credited.
      _data.loans.Add(new ActiveLoan(def));

      Money loanamt = new Money(def.loanamt.Evaluate());
      Game.ctx.sim.player.DoAdd(loanamt, Reason.OtherOneTimeRevenue);

      Game.ctx.hud.tickers.Add(new TickerEntryText(Loc.Get("loans.ticker", "loan", Loc.Money(loanamt)), 60f));
      return true;
   }

   // Perform loan repayments, and return the total amount repaid
   public Money PerformAllLoanPayments()
   {
      var total = (Money)0;
      var loans = _data.loans;

      bool anyLoanRepaid = false;
      // Iterate backwards so we can remove from the list
      for (int i = loans.Count - 1; i >= 0; i--)
      {
         total += (Money)loans[i].paymentamt;
         loans[i].daysleft--;
         if (loans[i].daysleft <= 0)
         {
            loans.RemoveAt(i);
            anyLoanRepaid = true;
         }
      }

      // The achievement hook fires at most once per call, even when several loans finish on the
      // same day.
      if (anyLoanRepaid) Game.serv.achievements.OnAfterSomeLoanRepaid();
      return total;
   }

   public bool FullyRepayLoan(string id)
   {
      var idx = _data.loans.FindIndex(loan => loan.id == id);
      if (idx < 0)
      {
         Logger.Warning("Loan not active: " + id);
         return false;
      }

      var loan = _data.loans[idx];

      Money amt = loan.TotalAmountOwed();

      // DoAdd is called with amt unchanged as an expense, so the amount owed is expected to be
      // negative; zero or positive owed values are rejected here rather than paid.
      if (amt >= (Money)0)
      {
         Logger.Warning("Invalid outstanding loan amount: " + amt + " id " + id);
         return false;
      }
      if (!Game.ctx.sim.player.CanSpend(amt))
      {
         Logger.Warning("Not enough money to repay loan " + id);
         return false;
      }

      _data.loans.RemoveAt(idx);
      Game.ctx.sim.player.DoAdd(amt, Reason.OtherOneTimeExpense);

      Game.serv.achievements.OnAfterSomeLoanRepaid();
      return true;
   }
   
   #endregion // Loans
   

   // ---- City state and target ----

   public float economyState { get { return _data.econ.econstate.current; } }
   public float economyTarget { get { return _data.econ.econstate.goal; } }

   // Debug only, changes the economy target
   public void DebugSetEconomyTarget(float target) { _data.econ.econstate.SetGoal(target); }

   private void OnNewGame(GameEvent gev)
   {
      InitializeEconomy(Game.ctx.scenario.startup.startingEconomy);
   }

   // This is only needed when starting a new game or loading a scenario. Starting a savegame already has the econ state loaded
   public void InitializeEconomy(float startingEconomy)
   {
      // Set both goal amd current so it doesn't transition and produce a message on frame 1
      _data.econ.econstate.SetGoalAndCurrent(startingEconomy);
      UpdateCityEconomy();
   }

   public void UpdateCityEconomy()
   {
      if (_data.econ.nextcheckts < Game.ctx.clock.elapsedSimSeconds)
      {
         PerformEconomyUpdate();
         // The next check is advanced from the previous timestamp, not from now, so after a long
         // gap several hours may each trigger a new goal until nextcheckts catches up with the
         // clock.
         _data.econ.nextcheckts += (int)(settings.econCheckDelayDays.Evaluate() * GameClock.SIM_SECONDS_PER_CALENDAR_DAY);
      }

      var econ = _data.econ.econstate;

      // Show a ticker if the economy changes state
      float before = econ.current;
      // Settings give a maximum change per day, while this runs hourly, so the value is divided by
      // 24. For example, 0.48 per day allows at most 0.02 per hourly update.
      econ.maxvelocity = settings.econMaxChangePerDay.Evaluate() / 24f; // Set the max velocity on every update in case the settings changed
      econ.Update();
      float after = econ.current;
      if (DidEconStateChange(before, after)) {
         Game.ctx.hud.tickers.Add(new TickerEntryText(GetEconStateChange(before, after), 30f));
      }
   }

   private void PerformEconomyUpdate()
   {
      // A new goal is drawn uniformly from -1 to 1. The current state then drifts toward it at
      // maxvelocity, so a swing from -1 to 1 at 0.02 per hour takes 100 hours.
      float newstate = RandomExtensions.Generate(GetRng(), -1f, 1f);
      _data.econ.econstate.SetGoal(newstate);
   }

   public string GetEconStateName()
   {
      float val = economyState;
      string label = val < ECON_LOW_THRESHOLD ? "low" : (val > ECON_HIGH_THRESHOLD ? "high" : "mid");
      float diff = economyTarget - val;
      // Differences under 0.01 count as flat, so no up or down suffix is added.
      bool dir_small = Math.Abs(diff) < 0.01;
      string trend = dir_small ? string.Empty : (diff > 0 ? ".up" : ".down");

      return Loc.Get("econ.name." + label + trend);
   }

   public bool DidEconStateChange(float before, float after)
   {
      // The boundaries are asymmetric: exactly 0.4 still counts as mid, and exactly -0.4 also
      // counts as mid, matching the labels in GetEconStateName. Keep this consistent with
      // GetEconStateChange.
      return (before <= ECON_HIGH_THRESHOLD && after > ECON_HIGH_THRESHOLD)
         || (before >  ECON_HIGH_THRESHOLD && after <= ECON_HIGH_THRESHOLD)
         || (before >= ECON_LOW_THRESHOLD && after < ECON_LOW_THRESHOLD)
         || (before <  ECON_LOW_THRESHOLD && after >= ECON_LOW_THRESHOLD);
   }

   public string GetEconStateChange(float before, float after)
   {
      if (before <= ECON_HIGH_THRESHOLD && after > ECON_HIGH_THRESHOLD) return Loc.Get("econ.desc.mid.to.high");
      if (before > ECON_HIGH_THRESHOLD && after <= ECON_HIGH_THRESHOLD) return Loc.Get("econ.desc.high.to.mid");
      if (before >= ECON_LOW_THRESHOLD && after < ECON_LOW_THRESHOLD) return Loc.Get("econ.desc.mid.to.low");
      if (before < ECON_LOW_THRESHOLD && after >= ECON_LOW_THRESHOLD) return Loc.Get("econ.desc.low.to.mid");
      // This is only reached when DidEconStateChange is false; callers check that first, so this
      // fallback text is not normally shown.
      return Loc.Get("econ.desc.mid.to.high");
   }
   
   // ---- RentMultipliers ----

   public RentMultipliers GetRentMultipliersUnsafe() { return _data.multipliers; }

   // Get the minutes the rent multipliers will be unlocked, or -1 if they are already unlocked
   public int GetUnlockMinutes()
   {
      if (_data.multipliers.Locked)
      {
         float seconds = _data.multipliers.unlockTime - Game.ctx.clock.elapsedSimSeconds;
         // The value is rounded to whole minutes, so a lock with under half a minute left reports
         // 0 rather than -1.
         int minutes = (int)Mathf.Round(seconds / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE);
         return minutes;
      }
      return -1;
   }

   public float FindRentMultiplierForEntity(Entity e) {
		RentMultipliers.Type type = RentMultipliers.FindTypeForEntity(e);
		// Entities without a rent type always pay the unmodified rent of 1.
		return type != RentMultipliers.Type.None ? _data.multipliers.Get(type) : 1f;
	}
   
   // ---- Serialization ----

   public Hashtable Save()
   {
      var mydata = new Hashtable();
      mydata.Add("data", Game.serv.serializer.Serialize(_data, false));
      return mydata;
   }

   public void Load(Hashtable data)
   {
      if (data.ContainsKey("data"))
      {
         // The saved state is replaced only when the key exists. Otherwise the state built at
         // construction is kept.
         SaveLoadUtils.DeserializeSingleKey<EconomyState>(data, "data", result => _data = result);
      }
   }
}

#endregion // EconomyManager


#region PerformerRecord

public class PerformerRecord
{
   public static readonly FloatRange MULTIPLIER_RANGE = new FloatRange { from = 0f, to = 2f };

   public enum State { Waiting, Booked }

   public int eventid;
   public string performerdef;
   public string performerpool;
   public string name;
   public string category;
   public int cashcost;
   public State state;
   public float waitexpiration;

   public int eventroom;
   public int eventday;
   public FloatRange eventtimes;
   public int eventattendees;
   public bool attendeesnotified;
   public int attendeespaid;

   public int roomid;
   public int peepid;

   public Gender gender = Gender.F;
   public float ticketpricemultiplier = 1f;
   
   private PerformerDef _def;

   private HotelGuestDef _guestdef;
   
   public enum UIState { Available, Booked, Locked }
   
   public UIState GetBookingState()
   {
      return isBooked ? UIState.Booked : ( CanBeBooked() ? UIState.Available : UIState.Locked);
   }
   
   // true if we can actually assign it right this second
   private bool CanBeBooked()
   {
      if (isBooked) return false;
      
      if (!Game.ctx.sim.player.CanSpend((Money)cashcost)) return false;
      
      if (def.tokencosts != null)
      {
         for (int i=0; i<def.tokencosts.Count; i++)
         {
            var token = def.tokencosts[i];
            if (!Game.ctx.sim.player.CanSpendTokens(token.token, token.GetCostRounded())) return false;
         }
      }
      
      if (!def.reqs.AllSatisfied(null)) return false;
      
      // validate existing event spaces
      for (int i=0; i<def.eventspaces.Count; i++)
      {
         if (!IsAnyEventSpaceOfThisTypeReady(def.eventspaces[i])) return false;
      }
      
      // find a hotel room for the guest
      EventSpaceManager.FindPerformerHotelRoom(def, out Entity room, out bool foundroom);
      // Both the room and the found flag must be set. A returned room alone is not enough.
      if (room == null || !foundroom) return false;
      
      return true;
   }
   
   public bool IsAnyEventSpaceOfThisTypeReady(string space)
   {
      // A template with no cached entities, or a non-HashSet result, counts as not ready.
      if (Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(space) is HashSet<Entity> poss_es)
         return poss_es.Any(e => Game.ctx.sim.eventspaces.IsEventSpaceReadyToAssign(e));
      return false;
   }
   
   public bool isWaiting => state == State.Waiting;
   public bool isBooked => state == State.Booked;
   
   public PerformerDef def { get {
      // the def does not change at runtime, so it can be cached
      if (_def == null) _def = Game.serv.globals.settings.hotels.FindPerformerDefById(performerdef);
      return _def;
   } }

   public HotelGuestDef guestdef { get {
      // This cache has no null guard: a failed lookup is retried on every access.
      if (_guestdef == null) _guestdef = Game.serv.globals.settings.hotels.FindGuestDefById(performerpool);
      return _guestdef;
   } }
   
   public Money GetPeepTicketRev()
   {
      return (Money)(def.ticketprice.Evaluate() * ticketpricemultiplier);
   }
      
   public RandomRange GetPeepRangeEffective()
   {
      float lowunbiased = def.minpeeps.Evaluate();
      float highunbiased = def.maxpeeps.Evaluate();
      // The multiplier goes through the def's conversion curve, and both peep bounds are scaled by
      // the same factor before rounding.
      float bias = def.pricetopeepconversion.Eval(ticketpricemultiplier);
      // the ticket price multiplier biases the number of attendees
      RandomRange range = new RandomRange();
      range.from = (int)Math.Round(lowunbiased * bias);
      range.to = (int)Math.Round(highunbiased * bias);
      return range;
   }
   
   public int GetUIImageIndex()
   {
      // Image indices: entertainers use 2 and 3, others use 0 and 1, with female first.
      if (def.IsEntertainer()) return gender == Gender.F ? 2 : 3;
      return gender == Gender.F ? 0 : 1;
   }
   
   public PerformerDef.PerformerType FindPerformerTypeOrNull()
   {
      // Records without a pool have no performer type, so the name and category are left
      // unchanged.
      if (performerpool == null) return null;
      for (int i = 0; i < def.performers.Count; i++)
      {
         if (def.performers[i].performerpool == performerpool) return def.performers[i];
      }
      return null;
   }

   public void ResetNameAndCategory(IRandom rng)
   {
      var pt = FindPerformerTypeOrNull();
      if (pt != null)
      {
         name = Game.serv.loc.GetPattern(pt.locpattern, rng);
         category = Game.serv.loc.GetValue(pt.loccat, rng);
      }
   }

   public static int SortByBookedThenCashCost(PerformerRecord a, PerformerRecord b)
   {
      // put Booked ones at the top
      if (a.isBooked && !b.isBooked) return -1;
      // Booked records sort ahead of waiting ones. Then records sort by ascending cost, then by
      // name. Cost subtraction is fine for realistic costs but would overflow near int limits.
      if (b.isBooked && !a.isBooked) return 1;
      
      // by cost
      if (a.cashcost != b.cashcost) return a.cashcost - b.cashcost;
      
      // by name
      return string.Compare(a.name, b.name);
   }

   public static PerformerRecord Generate(int eventid, PerformerDef def, PerformerDef.PerformerType performer, IRandom rng)
   {
      float cc_range = def.cashcostplusminus.Evaluate();
      float expires_days_range = rng.Generate(def.daysonlist);

      float cc_base = def.cashcost.Evaluate();
      // The cost is rolled uniformly within cashcost plus or minus cashcostplusminus, rounded,
      // then snapped to a multiple of 100. For example, a base of 1000 with a spread of 250 rolls
      // between 750 and 1250, and a roll of 1137 becomes about 1100.
      int cc_roll = MathUtil.SnapTo((int)Math.Round(rng.Generate(new RandomRangeF(cc_base - cc_range, cc_base + cc_range, 1))), 100);

      PerformerRecord record = new PerformerRecord();
      record.eventid = eventid;
      record.performerdef = def.id;
      record.name = Game.serv.loc.GetPattern(performer.locpattern, rng);
      record.category = Game.serv.loc.GetValue(performer.loccat, rng);
      record.gender = performer.gender;
      record.cashcost = cc_roll;
      record.performerpool = performer.performerpool;
      record.state = State.Waiting;
      // The expiry is rolled in days from daysonlist and stored as an absolute sim-second
      // timestamp.
      record.waitexpiration = Game.ctx.clock.elapsedSimSeconds + expires_days_range * GameClock.SIM_SECONDS_PER_CALENDAR_DAY;

      return record;
   }
}
#endregion // PerformerRecord

} // end namespace
