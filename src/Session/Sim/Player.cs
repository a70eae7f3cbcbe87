using System.Collections;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.Util;
using Game.Services;
using Game.Util;
using UnityEngine;
using Game.Session.Sim;
using MideTra.Math;

namespace Game.Session.Sim
{
  public class CameraPosition
  {
    public float x;
    public float y;
    public float zoom;
  }
  
  public class PlayerData
  {
    public Services.Settings.StartupSettings startup;
    public Money money;
    public CameraPosition camera;
    public List<int> tokens = new List<int>();
    public Dictionary<string, Xorshift> rngs = new Dictionary<string, Xorshift>();
  }
  
  /// <summary>
  /// Provides a more friendly interface to player resources such as money and tokens so the source of truth can be world data structures, while ancillary data such as rngs and special tokens like resident tokens can be dynamically created without as much save/load
  /// headache. 
  /// </summary>
  public class Player : SubManager<SimManager>, ISaveLoadProvider, ISaveLoadObserver
  {
    private SimManager _manager;
    private PlayerData _data;
    /// <summary>
    /// Raised only by DoAdd, never by DoAddBatch.
    /// </summary>
    public Listeners<Money, Money>    OnCashChange;    // (from,to)          
    public Listeners<TokenType, int, int> OnTokenChange;   // (type,from,to)     

    /// <summary>
    /// Autosave fires daily at this hour, but DoAutosave only saves every fifth day.
    /// </summary>
    public readonly float AUTOSAVE_HOUR = 0.1f;

    public BudgetHistory history = new BudgetHistory();
    private int _lastAutosaveDay = -1;
    private AlarmId _autosaveAlarm;
    public Listeners OnHistoryChange;

    public void Initialize(SimManager manager)
    {
      _data = new PlayerData();
      _manager = manager;
      // Day rollover of the ledger is tied to the business daily update, before revenues are
      // recorded.
      _manager.biz.BeforeDailyRevUpdate.Add(BeforeBusinessUpdates);
      _autosaveAlarm = Game.ctx.clock.ScheduleDailyAlarm(AUTOSAVE_HOUR,DoAutosave);
      Game.serv.scenarios.OnScenarioGameStartedOrLoaded.Add(OnScenarioStarted);
      OnCashChange  = new Listeners<Money, Money>();
      OnTokenChange = new Listeners<TokenType, int, int>();
      OnHistoryChange = new Listeners();
      InitializeMoneyAtStartup((Money)Game.ctx.scenario.startup.startingMoney);
    }

    /// <summary>
    /// Initialize just the player's cash and history (without other budget parameters)
    /// </summary>
    public void InitializeMoneyAtStartup(Money amt)
    {
      _data.money = amt;
      history.ResetAllHistory(amt);
    }

    public void Release()
    {
      history = null;
      OnHistoryChange.Clear();
      OnTokenChange.Clear();
      OnCashChange.Clear();
      Game.serv.scenarios.OnScenarioGameStartedOrLoaded.Remove(OnScenarioStarted);
      Game.ctx.clock.UnscheduleDailyAlarm(ref _autosaveAlarm);
      _manager.biz.BeforeDailyRevUpdate.Remove(BeforeBusinessUpdates);
      _manager = null;
    }

    /// <summary>
    /// Skipped during tutorials or when autosave is off. Saves on days divisible by five, at most
    /// once per day number.
    /// </summary>
    private void DoAutosave()
    {
      if (Game.serv.tutorial.IsAnyRunning)
        return;
      if (!Game.serv.saveload.player.prefs.game.autosave)
        return;
      
      int today = Game.ctx.clock.currentDayNumber;
      
      if (today % 5 == 0 && today != _lastAutosaveDay)
      {
        _lastAutosaveDay = today;
        Game.ctx.AutosaveGameAndMaybeQuit();
      }
    }

    #region Cash & Transactions

    public Money cash { get { return _data.money; }}
    /// <summary>
    /// Costs are negative amounts; a cost of -50 needs cash of at least 50. Any positive amount
    /// returns false.
    /// </summary>
    public bool CanSpend(Money cost) { return cost == 0 || (cost < 0) && -cost <= cash; }

    public void DoAdd(Money income, Reason reason, Board.GridPosF flyouttarget)
    {
      DoAdd(income, reason);
      Game.ctx.hud.flyouts.MakeMoneyFlyout(flyouttarget, income);
    }

    public void DoAdd(Money income, Reason reason, Session.Entities.Entity flyouttarget)
    {
      DoAdd(income,reason);
      Game.ctx.hud.flyouts.MakeMoneyFlyout(flyouttarget, income);
    }

    public void DoAdd(Money income, Reason reason)
    {
      Money old = cash;
      _data.money += income;
      history.RecordChange(income, reason, 0);
      OnCashChange.Invoke(old, cash);
    }

    /// <summary>
    /// Records the change without raising OnCashChange or a flyout, so callers must notify
    /// listeners after a batch.
    /// </summary>
    public void DoAddBatch(Money income, Reason reason, int eid = 0)
    {
      _data.money += income;
      history.RecordChange(income, reason, eid);
    }

    #endregion
    #region Budget history etc

    public void BeforeBusinessUpdates()
    {
      history.SwitchToNextDay();
      OnHistoryChange.Invoke();
    }

    #endregion

    #region Tokens

    public int GetTokens(TokenType type) 
    { return _data.tokens.GetWithAutofill((int)type,0); }

    /// <summary>
    /// Same sign rule as CanSpend: cost is zero or negative, and its magnitude may not exceed the
    /// held count.
    /// </summary>
    public bool CanSpendTokens(TokenType type, int cost) { return cost <= 0 && !(-cost > GetTokens(type)); }

    public void SetTokens(TokenType type, int value)
    {
      // GetWithAutofill grows the list so the index assignment below is in range.
      var prev = _data.tokens.GetWithAutofill((int)type,0);
      _data.tokens[(int)type] = value;
      OnTokenChange.Invoke(type, prev, value);
    }

    public void IncrementTokens(TokenType type, int delta, Entities.Entity target = null)
    {
      int prev = GetTokens(type);
      SetTokens(type, prev+delta);
      if(target != null) 
        Game.ctx.hud.flyouts.MakeTokenFlyout(target, type, delta);
    }  

    #endregion

    public IRandom GetRng(string id)
    {
      Xorshift rng;
      if (!_data.rngs.TryGetValue(id, out rng))
      {
        // Each generator's seed mixes the scenario seed with the id's FNV-1a hash, which unlike
        // string.GetHashCode on .NET is the same in every run. Once created, the generator is
        // stored and saved, so its sequence continues across loads.
        uint seed = Game.ctx.scenario.rngseed ^ System.Linq.Enumerable.Aggregate(id, 2166136261u, (h, c) => (h ^ c) * 16777619u);
        rng = new Xorshift();
        rng.Init(seed);
        _data.rngs[id] = rng;
      }
      return rng;
    }

    #region Scenario Load

    void OnScenarioStarted(ScenarioService.Type type, ScenarioDefinition def)
    {
      // Only a fresh start from file resets money and economy; the listener call below runs for
      // loaded games too, refreshing cash displays.
      if (type == ScenarioService.Type.StartedFromFile)
      {
        InitializeMoneyAtStartup((Money)def.starting.startingMoney);
        _manager.economy.InitializeEconomy(def.starting.startingEconomy);
      }
      
      OnCashChange.Invoke(_data.money, _data.money);
    }
    #endregion

    #region Save Load

    public Hashtable Save()
    {
      var data = new Hashtable();
            
      data.Add("data", Game.serv.serializer.Serialize(_data));
      data.Add("budget", Game.serv.serializer.Serialize(history));

      return data;
    }

    public void Load(Hashtable data)
    {
      // A missing key leaves the current data in place.
      SaveLoadUtils.DeserializeSingleKey<PlayerData>(data, "data", player => _data = player);
      SaveLoadUtils.DeserializeSingleKey<BudgetHistory>(data, "budget", budget => history = budget);
    }

    public void OnBeforeSave()
    {
      var pos = Game.serv.camera.GetPosition();
      var zoom = Game.serv.camera.GetZoom();
      _data.camera = new CameraPosition { x = pos.x, y = pos.y, zoom = zoom };
    }

    public void OnAfterLoad()
    {
      // preserve camera position from the save under a new session
      if (_data.camera != null)
      {
        Game.serv.camera.SetPosition(new Vector2(_data.camera.x, _data.camera.y), false, 1);
        Game.serv.camera.SetZoom(_data.camera.zoom, false, 0.3f);
      }
    }
    #endregion
  }
}
