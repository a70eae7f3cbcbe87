/*
 * Counts enabled, fully built units that carry at least one of the goal's tags, and reports that
 * count as progress. The count is redone in full when the goal is added, on every day change, and
 * whenever the template of an entity that is created, finished or destroyed shares a tag with the
 * goal.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems;
using Game.Systems.Events;
using System.Collections.Generic;

namespace Game.Session.Quests {
  public class GoalCountUnits : BaseGoal {
    public TagList tags;

    public GoalCountUnits() : base() { }

    public override void OnAdded() {
      Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityAdded);
      Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnEntityAdded);
      Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnEntityRemoved);
      Game.ctx.clock.onDayChange.Add(OnDayChanged);

      RecountUnits(true);
    }

    public override void OnRemoved() {
      Game.ctx.clock.onDayChange.Remove(OnDayChanged);
      Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnEntityRemoved);
      Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityAdded);
      Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnEntityAdded);
    }

    private void OnDayChanged() {
      RecountUnits(false);
    }

    private void OnEntityAdded(GameEvent gev) {
      var ent = Game.ctx.entityman.Find(gev.eid);
      if (ent != null) {
        ProcessChange(ent.config);
      }
    }

    private void OnEntityRemoved(GameEvent gev) {
      // Destroy events carry only a template id in context; without it the change cannot be
      // matched against tags.
      if (gev.context == null) {
        return;
      }

      // Only the config handle is sent on this event.
      var config = Game.ctx.entityman.FindTemplate(gev.context);
      if (config != null) {
        ProcessChange(config);
      }
    }

    private void ProcessChange(EntityTemplate config) {
      if (config.unit != null) {
        var configtags = config.unit.tags;
        if (configtags != null) {
          // Tag lists are small, so this will be pretty fast
          if (tags.ContainsAtLeastOneOf(configtags)) {
            // Any matching change triggers a full recount rather than adjusting the count, so the
            // result cannot drift.
            RecountUnits(false);
          }
        }
      }
    }

    private void RecountUnits(bool startup) {
      // Cleared first because the set is static and shared by every instance.
      s_ents.Clear();

      foreach (var tag in tags) {
        var cached = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tag);
        if (cached != null) {
          foreach (var ent in cached) {
            // Need to make sure we're talking about active, built entities
            if (ent.enabled &&
                ent.components.placement != null &&
                !ent.components.placement.NeedsToBeBuilt()) {
              // The set drops duplicates, so a unit carrying two listed tags is counted once; tags
              // A and B on the same building still add 1.
              s_ents.Add(ent);
            }
          }
        }
      }

      int count;
      {
        count = s_ents.Count;
        s_ents.Clear();
      }

      RegisterProgress(count, startup);
    }

    private static HashSet<Entity> s_ents = new HashSet<Entity>();
  }
}
