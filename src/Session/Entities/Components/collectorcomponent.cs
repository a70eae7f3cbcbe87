using System;
using System.Linq;
using System.Collections.Generic;
using Game.Services;
using Game.Session.Board;
using Game.Session.Assets;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.AI;
using UnityEngine;

namespace Game.Session.Entities.Components {
public class CollectorComponent : BaseComponent {

    float       _destroysHour;
    AlarmId     _binSendAlert;

    public CollectorComponent() {}

    public CollectorConfig      config { get { return _baseConfig as CollectorConfig; } }
    public CollectorData        data   { get { return _entity.data.collector; } }

    public override void OnAfterEntityAdded(bool loaded) {
        base.OnAfterEntityAdded(loaded);
        // Per-entity offset from the id, so bins and destroyers do not all fire at the same
        // moment.
        var      rnd     = _entity.components.ident.ConvertIdToHashFloat(121u);
        _destroysHour    = config.isDestroyer ? config.destroytime + rnd : 0.0f;

        if (config.isBin) {
            _binSendAlert  = Game.ctx.clock.ScheduleAlarmRepeating(6f, rnd, MaybeSendToCollector);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnAfterConstruction);
        }

        RefreshVisuals();
    }

    public override void OnBeforeEntityRemoved(bool shutdown) {
        if (config.isBin) {
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnAfterConstruction);
            Game.ctx.clock.UnscheduleDailyAlarm(ref _binSendAlert);
        }
        base.OnBeforeEntityRemoved(shutdown);
    }

    void Update() {
        if (config.isDestroyer && Game.ctx.clock.DidLastFrameCrossHourOfDay(_destroysHour)) {
            MaybeDestroy();
        }
    }

    internal void RefreshVisuals() {
        _entity.components.sprite.ToggleLayout(LayoutType.Closed, isAtLeastHalfFull);
        _entity.components.notif.Toggle(NotifType.TrashProblem, isFull);
    }

    /// <summary>
    /// A newly built destroyer for the same item gives this bin a chance to send its trash at once.
    /// </summary>
    internal void OnAfterConstruction(GameEvent gev) {
        Entity  neweid = Game.ctx.entityman.Find(gev.eid);
        if (neweid != null) {
            CollectorConfig  cfg = neweid.config.collector;
            if (cfg != null && cfg.isDestroyer && cfg.item == config.item) {
                MaybeSendToCollector();
            }
        }
    }
    internal int spaceLeft              { get { return config.capacity - data.stored; } }
    internal bool isFull                { get { return data.stored >= config.capacity; } }
    /// <summary>
    /// Integer division, e.g. capacity 5 gives a threshold of 2.
    /// </summary>
    internal bool isAtLeastHalfFull     { get { return data.stored >= config.capacity/2; } }
    /// <summary>
    /// Zero capacity reads as full.
    /// </summary>
    public float fractionOccupied       { get { return config.capacity != 0 ? (float)data.stored/(float)config.capacity : 1.0f; } }

    bool CanConsumeTrash(TrashType item, int amount) {
        return config.item == item && !(amount > spaceLeft);
    }

    /// <summary>
    /// Always tries to dispatch and refreshes visuals, even when nothing was taken.
    /// </summary>
    public bool TryConsumeTrash(TrashType type, int amount) {
        bool        consumed        = CanConsumeTrash(type, amount);
        if (consumed) {
            data.stored += amount;
        }
        MaybeSendToCollector();
        RefreshVisuals();
        return consumed;
    }

    public void MaybeSendToCollector() {
        if (config.type == CollectorConfig.UnitType.Bin && isAtLeastHalfFull) {
            Game.ctx.sim.support.AddTaskIfNotStarted(SupportTaskType.TaskTrashCollect, _entity.id, config.npcworkhours);
        }
    }

    /// <summary>
    /// Without a destroyer that can take the whole load, the bin keeps its trash and the worker
    /// gets no new script.
    /// </summary>
    public void FinishTrashDeliverTask(Entity worker) {
        Entity          destroyer  = FindNextAvailableDestroyer();
        if (destroyer != null) {
            // Checked by IsAvailableDestroyerForMe first, so this consume succeeds and clearing
            // the bin loses nothing.
            destroyer.components.collector.TryConsumeTrash(config.item, data.stored);
            data.stored = 0;

            MakeDeliveryActions(worker, destroyer);
        }
        RefreshVisuals();
    }

    public Entity FindNextAvailableDestroyer() {
        return Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where(IsAvailableDestroyerForMe).FirstOrDefault();
    }

    bool IsAvailableDestroyerForMe(Entity e) {
        return e.config.collector != null && e.config.collector.type == CollectorConfig.UnitType.Destroyer && e.components.collector.CanConsumeTrash(config.item, data.stored);
    }

    void MaybeDestroy() {
        if (!isAtLeastHalfFull) return;

        Game.ctx.sim.support.AddTaskIfNotStarted(SupportTaskType.TaskTrashDestroy, _entity.id, config.npcworkhours);
    }

    public void FinishTrashDestroyTask(Entity worker) {
        data.stored = 0;
        RefreshVisuals();
    }

    /// <summary>
    /// Appends to results the bins on the generator's floor that accept this trash type.
    /// </summary>
    public static void PopulateWithAvailableBins(Entity generator, TrashType type, List<Entity> results) {
        Predicate<Entity>    pred    = (e) => {
            CollectorConfig collect = e.config.collector;
            return collect != null && collect.item == type && collect.isBin;
        };

        int         y = generator.data.placement.gridpos.y;
        List<Entity>     list = Game.ctx.board.grid.CollectFloorEntities(y, pred, results);
    }

    public static void MakeDeliveryActions(Entity worker, Entity target) {
        GameScript      gs          = worker.components.script.queue.Head as GameScript;
        string          task        = gs == null ? null : gs.task;

        GameScript      go      = ScheduleManager.MakeScriptInstance("script-go-to-poi-and-wait", task, target.id);

        worker.components.script.AddScript(go);
    }

    /// <summary>
    /// True if any listed template has a destroyer that is full. An empty or null list logs a
    /// warning and returns false.
    /// </summary>
    public static bool DoesFullRoomExist(List<string> templates) {
        if (templates == null || templates.Count < 1) {
            Logger.Warning("Missing template for trash test");
            return false;
        }
        for (int n = 0, end = templates.Count; n < end; ++n) {
            if (DoesFullRoomExist(templates[n])) {
                return true;
            }

        }
        return false;
    }
    public static bool DoesFullRoomExist(string template) {
        var     map = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
        if (map == null) return false;
        Func<Entity,bool>   pred = (e) => {
            CollectorConfig cfg = e.config.collector;
            return cfg != null && cfg.isDestroyer && e.components.collector.isFull;
        };
        return map.Any(pred);
    }
}
}
