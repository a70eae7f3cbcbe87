using System;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.UI.Session;
using Game.UI.Session.MoveIns;
using Game.Services;
using UnityEngine;
using MideTra.Util;
using MideTra.Math;
using Game.Session.Board;
using Game.Util;

namespace Game.Session.Sim
{
  /// <summary>
  /// Maps notification types to sprites by linear search; the first matching entry wins, and an
  /// unmapped type gives null.
  /// </summary>
  public class NotifSpriteMapping : MonoBehaviour
  {
    [Serializable]
    public struct NotifSpriteEntry
    {
      public NotifType type;
      public Sprite sprite;
    }

    public List<NotifSpriteEntry> entries = new List<NotifSpriteEntry>();

    public Sprite FindSprite(NotifType type)
    {
      for (int i = 0; i < entries.Count; ++i)
      {
        NotifSpriteEntry entry = entries[i];
        if (entry.type == type)
        {
          return entries[i].sprite;
        }
      }
      return null;
    }
  }


  /// <summary>
  /// Ids of zero mean no workplace or no home, as MakeWorkerData writes when the entity is null.
  /// </summary>
  public class WorkerInstance
  {
    public int id;
    public int workid;     
    public int homeid;     
    /// <summary>
    /// Valid only for visitors.
    /// </summary>
    public int visitid;    
  }
  
  public class PeepManager : SubManager<SimManager>
  {
    /// <summary>
    /// Spawn a visitor and animate their entry for target structure
    /// </summary>
    public Entity SpawnVisitor(string template, int spawnerid, int visitid, float xGridOffset = 0f)
    {
      // The spawner must exist; Find returning null here would throw on the next line.
      Entity spawner = Game.ctx.entityman.Find(spawnerid); 
      GridPosF gridPos = (GridPosF) spawner.components.placement.GetGridPosition();
      // The offset is fractional, so the visitor can stand off the grid column of the spawner.
      gridPos.x += xGridOffset;
      // The callback runs from CreateEntity; a null entity is only logged.
      Action<Entity> action = (Entity e) =>
      {
        if (e != null)
        {
          CustomizeHelper(e, 0, 0, 0, visitid, spawnerid);
          CustomizeAppearance(e, PeepData.MakeRandomGender(GetRng()));
        }
        else
        {
          Logger.Warning("Can't spawn visitor with unknown template " + template);
        }
      };
      Entity v = SpawnHelper(template, action, gridPos);
      return v;
    }

    public Entity SpawnHotelGuest(string template, int frontdesk)
    {
      Action<Entity> action = (Entity e) =>
      {
        if (e != null)
        {
          // The front desk id goes into visitid and spawnerid stays zero, unlike SpawnVisitor.
          CustomizeHelper(e, 0, 0, 0, frontdesk, 0);
          CustomizeAppearance(e, PeepData.MakeRandomGender(GetRng()));
        }
        else
        {
          Logger.Warning("Can't spawn visitor with unknown template " + template);
        }
      }; 
      Entity v = SpawnHelper(template, action);
      return v;
    }

    /// <summary>
    /// Spawn a single resident
    /// </summary>
    public Entity SpawnResident(Entity home, ResidentData res, int index)
    {
      string template = res.tmpl;
      Action<Entity> action = (Entity e) =>
      {
        if (e != null)
        {
          CustomizeHelper(e, 0, home.id, index);
          CustomizeAppearance(e, res.gender);
        }
        else
        {
          Logger.Warning("Can't spawn resident with unknown template " + template);
        }
      };
      Entity r = SpawnHelper(template, action);
      return r;
    }

    public bool RemoveResident(ResidentData data, bool playerInitiated)
    {
      return RemovePeep(data.id, playerInitiated);
    }

    public Entity SpawnWorker(Entity work, int index)
    {
      // Worker templates cycle by index, so index 5 with 2 templates uses template 1. An empty
      // template list throws.
      int templaceIndex = index % work.config.workplace.workertemplates.Count;
      string template = work.config.workplace.workertemplates[templaceIndex];
      Action<Entity> action = (Entity e) =>
      {
        if (e != null)
        {
          CustomizeHelper(e, work.id, 0, index);
          // Appearance draws from the workplace's own generator, not the shared peep generator, so
          // worker looks depend on that workplace.
          CustomizeAppearance(e, PeepData.MakeRandomGender(work.data.ident.rng));
        }
        else
        {
          Logger.Warning("Can't spawn worker with unknown template " + template);
        }
      }; 
      Entity w = SpawnHelper(template, action);
      return w;
    }

    public bool FireWorker(WorkerInstance data, bool playerInitiated)
    {
      return RemovePeep(data.id, playerInitiated);
    }

    /// <summary>
    /// Returns false when the id no longer maps to an entity, so repeated removal is harmless.
    /// </summary>
    private bool RemovePeep(int id, bool playerInitiated)
    {
      Entity e = Game.ctx.entityman.Find(id);
      if (e != null)
      {
        Game.ctx.board.DestroyEntity(e, playerInitiated, "remove-peep");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Kill off a peep, and clean up all references
    /// </summary>
    public bool KillAndRemovePeep(int id)
    {
      return RemovePeep(id, playerInitiated:true);
    }

    /// <summary>
    /// This method is only used when shutting down the game, and it cleans up all peep references without performing an action or triggering an alarm
    /// </summary>
    public void KillPeepAtShutdown(int id)
    {
      RemovePeep(id, playerInitiated: false);
    }

    public void InterruptPeep(int id)
    {
      Entity peep = Game.ctx.entityman.Find(id);
      if (peep != null)
      {
        peep.components.script.Abort(true);
      }
    }

    public WorkerInstance MakeWorkerData(Entity peep, Entity workplace, Entity home = null)
    {
      WorkerInstance data = new WorkerInstance();
      data.id = peep.id;
      data.workid = workplace == null ? 0 : workplace.id;
      data.homeid = home == null ? 0 : home.id;
      return data;
    }

    private Entity SpawnHelper(string template, Action<Entity> proc, GridPos? spawnpos = null)
    {
      // Without a position, peeps appear at the default spawn point.
      var gridpos = (GridPosF)(spawnpos ?? Game.ctx.sim.spawners.GetDefaultSpawnPoint());
      return SpawnHelper(template, proc, gridpos);
    }
    
    private Entity SpawnHelper(string template, Action<Entity> proc, GridPosF spawnpos)
    {
      EntityTemplate tmpl = Game.ctx.entityman.FindTemplate(template);
      // An unknown template returns null without calling the callback, so the callback's own null
      // branch is not reached from here.
      if (tmpl == null)
      {
        return null;
      }
      GridPosF gridpos = spawnpos; 
      var entity = Game.ctx.board.CreateEntity(tmpl, gridpos, true, proc); 
      entity.components.peep.PlayAnimation(PeepAnim.PeepDefault, false);
      return entity;
    }

    private void CustomizeHelper(Entity peep, int workid, int homeid, int index, int visitid = 0, int spawnerid = 0 )
    {
      PeepData data = peep.data.peep;
      data.workid = workid;
      data.homeid = homeid;
      data.workstation = index;
      data.visitid = visitid;
      data.spawnerid = spawnerid;
    }
    
    private void CustomizeAppearance(Entity peep, Gender gender, int age = 0)
    {
      PeepData data = peep.data.peep;
      data.gender = gender;
      // Age is always stored as zero; the age argument is not read.
      data.age = 0;
      data.SetNameEscaped(Loc.Get(gender == Gender.F ? "firstname.f" : "firstname.m"));
      peep.components.peep.RefreshSpritePalette();
    }

    public struct ThoughtEntry : IEquatable<ThoughtEntry> {
      public PeepThought thought;
      public int count;

      /// <summary>
      /// Sorts by count, highest first.
      /// </summary>
      public static int Sort(ThoughtEntry a, ThoughtEntry b) { return b.count - a.count; }

      public bool Equals(ThoughtEntry other) {
        return this.thought == other.thought && this.count == other.count;
      }

      public override bool Equals(object obj) {
        if (obj == null || !(obj is ThoughtEntry))
          return false;

        ThoughtEntry other = (ThoughtEntry)obj;
        return this.Equals(other);
      }
      
      public override int GetHashCode() {
        // Shift binds looser than addition, so this is thought shifted by (8 + count).
        return (int)thought << 8 + this.count;
      }
    }

    /// <summary>
    /// Counts distinct peeps per thought: a peep logging the same thought several times counts
    /// once. Result is ordered by count, highest first.
    /// </summary>
    public List<ThoughtEntry> CollatePeepThoughts() {
      var counts = new Dictionary<PeepThought, HashSet<int>>();
      foreach(var peep in Game.ctx.entityman.GetCachedPeepEntitiesUnsafe()) {
        if (peep.components.peep == null)
          continue;

        foreach(var log in peep.data.peep.log) {
          DictionaryUtil.Add(counts, log.thought, peep.id);
        }
      }
      var l = new List<ThoughtEntry>();
      foreach(var kvp in counts) {
        if (kvp.Value.Count > 0) l.Add(new ThoughtEntry {
          thought = kvp.Key,
          count = kvp.Value.Count
        });
      }
      l.Sort(ThoughtEntry.Sort);
      return l;
    }
    
    public int GetThoughtCategory(PeepThought thought) {
      // Thought values of 10 or more are category 1, -10 or less are -1, and the rest are 0.
      if ((int)thought >= 10) return 1;
      if ((int)thought <= -10) return -1;
      return 0;
    }
    
    /// <summary>
    /// The generator is created once under the key "peepmgr" and kept in player data, so its state
    /// is saved with the player.
    /// </summary>
    public void Initialize(SimManager manager) {} public void Release() {} private IRandom GetRng() { return Game.ctx.sim.player.GetRng("peepmgr"); }
  }
}
