using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Board;
using Game.Systems.Events;
using UnityEngine;
using MideTra.Math;

namespace Game.Session.Sim {
public class SpawnerManager : SubManager<SimManager>, ISaveLoadProvider {
  const string SPAWNER_ENTITY_TAG = "spawner";
  const string SPAWNER_STARTER_TAG = "spawner-default";
  SpawnerManagerData _data;
  public SpawnerManager() {
  }
  public void Initialize(SimManager manager) {
    _data = new SpawnerManagerData();
    Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, AfterEntityCreated);
    Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, BeforeEntityDestroyed);
    Game.ctx.clock.onDayChange.Add(OnDayChange);
  }
  public void Release() {
    Game.ctx.clock.onDayChange.Remove(OnDayChange);
    Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, AfterEntityCreated);
    Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, BeforeEntityDestroyed);
    _data = null;
  }
  IRandom GetRng() {
    return Game.ctx.sim.player.GetRng("spawners");
  }
  /// <summary>
  /// At the day change, today's spawn history becomes yesterday's and a fresh today begins. The
  /// Collate methods read only yesterday.
  /// </summary>
  void OnDayChange() {
    _data.history.SwapAndReset();
  }
  public GridPos GetDefaultSpawnPoint() {
    var default_spawner = Game.ctx.entityman.Find(_data.defaultid);
    if(default_spawner != null) {
      return default_spawner.components.placement.GetGridPosition();
    } else {
      // The fallback sits one cell right of the map's left edge on row 0 and does not depend on
      // any spawner existing.
      return new GridPos(Game.ctx.board.grid.mapleft+1, 0);
    }
  }
  public void OnSpawnedVisitor(Entity visitor) {
    int vid = visitor.data.peep.visitid;
    _data.history.Add(vid, true);
  }

  public int CountSpawnedVisitors(bool yesterday) {
    var list = yesterday ? _data.history.yesterday : _data.history.today;
    return list.Select(e => e.succ).Sum();
  }

  public Dictionary<Entity, SpawningHistoryStats> CollateSpawnHistory() {
    // Entries whose target can no longer be found group under a null key and are dropped, so
    // destroyed spawners drop out of yesterday's stats.
    var groups = from entry in _data.history.yesterday
                 let entity = Game.ctx.entityman.Find(entry.t)
                 group entry by entity into @group
                 where @group.Key != null
                 select @group;
    var result = new Dictionary<Entity, SpawningHistoryStats>();
    foreach(var g in groups) {
      int spawned = g.Sum(entry => entry.s);
      int failed = g.Sum(entry => entry.f);
      result[g.Key] = new SpawningHistoryStats {
        spawned = spawned, failed = failed
      };
    }
    return result;
  }

  public Dictionary<int, int> CollateSpawnByTarget() {
    var groups = from entry in _data.history.yesterday
                 group entry by entry.t into @group
                 where @group.Key != 0
                 select @group;
    var result = new Dictionary<int, int>();
    foreach(var g in groups) {
      result[g.Key] = g.Select(e => e.succ).Sum();
    }
    return result;
  }

  void AfterEntityCreated(GameEvent gev) {
    var e = Game.ctx.entityman.Find(gev.eid);
    if(e.config.spawner != null) {
      TrackSpawner(e, add:true);
    }
  }
  void BeforeEntityDestroyed(GameEvent gev) {
    var e = Game.ctx.entityman.Find(gev.eid);
    if(e.config.spawner != null) {
      TrackSpawner(e, add:false);
    }
  }
  void TrackSpawner(Entity e, bool add) {
    int id = e.id;
    if(add) {
      // The first freebie spawner becomes the default, and later freebies never replace it. Zero
      // means no default, so an entity whose id is 0 could not be told apart from none.
      if(e.config.spawner.freebie && _data.defaultid == default(int)) {
        _data.defaultid = id;
      }
      if(!_data.spawners.Contains(id)) {
        _data.spawners.Add(id);
      }
    } else {
      if(_data.spawners.Contains(id)) {
        _data.spawners.Remove(id);
      }
      // When the default spawner is destroyed, the default is cleared rather than passed on, and
      // GetDefaultSpawnPoint falls back to a fixed grid position.
      if(_data.defaultid == id) {
        _data.defaultid = default(int);
      }
    }
  }
  
  /// <summary>
  /// Shuffling first spreads requests across spawners so the same one isn't always tried first. A
  /// spawner that only lacked capacity still counts as a place the visitor could have gone.
  /// </summary>
  public bool RequestVisitor(VisitorSpawnRequest request) {
    // if no spawner has enough capacity, we return false to tell game session
    // that it needs to keep the request
    GetRng().Shuffle(_data.spawners);
    bool wouldHaveSpawned = false;
    for(int i = 0; i < _data.spawners.Count; ++i) {
      var s = Game.ctx.entityman.Find(_data.spawners[i]);
      var result = s.components.spawner.TryAddSpawnRequest(request);
      if (result == SpawnRequestResult.Success) {
        return true;
      } else if (result == SpawnRequestResult.NotEnoughCapacity) {
        wouldHaveSpawned = true;
      }
    }
    // A failure is recorded, and the hint shown, only when some spawner was merely full. If every
    // spawner refused for another reason, or there are none, nothing is logged.
    if (wouldHaveSpawned) {
      _data.history.Add(request.targetid, false);
      Game.ctx.hud.onetimehints.MaybeShowHintLoc("ui.toomanyvisitors.hint");
    }
    // game session must hold request until next visitor is spawned
    return false;
  }
  public Hashtable Save() {
    var data = new Hashtable();
    data.Add("data", Game.serv.serializer.Serialize(_data, includeinfo:false));
    return data;
  }
  /// <summary>
  /// If the "data" key is missing, the data made by Initialize is kept as it is.
  /// </summary>
  public void Load(Hashtable data) {
    if(data.ContainsKey("data")) {
      SaveLoadUtils.DeserializeSingleKey<SpawnerManagerData>(data, "data", (result) => { _data = result; });
    }
  }
}
}
