using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Services.Settings;
using UnityEngine;
using Game.Util;
using Game.Systems.Values;
using Game.Systems.Requirements;
using Game.Session.Sim;

namespace Game.UI.Session.MoveIns
{
  /// <summary>
  /// A utility class for populating FeedbackRequirementLists and Comments for purposes of UI display
  /// </summary>
  public static class MoveInUtil
  {
    /// <summary>
    /// Fills results with one entry per placement requirement of the candidate, each tested against
    /// the cell under the empty space. Clears results first, so stale entries never survive a call.
    /// Returns false when the candidate has no requirements.
    /// </summary>
    public static bool PopulateMoveInRequirements(EntityTemplate candidate, Entity emptyspace, FeedbackRequirementList results)
    {
      results.Clear();
      GridPos pos = emptyspace.components.placement.GetGridPosition();
      GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(pos);
      PlacementRequirements reqs = candidate.placement.reqs;
      if (reqs != null)
        for (int i = 0; i < reqs.Count; ++i)
        {
          IPlacementRequirement req = reqs[i];
          bool canplace = req.CanPlace(candidate, cell, pos);
          FeedbackRequirementEntry entry = new FeedbackRequirementEntry(canplace, req);
          results.Add(entry);
        }
      return results.Count > 0;
    }

    /// <summary>
    /// Only satisfaction mods that provide a move-in explanation produce a comment; other mods are
    /// silently skipped. Returns false when no comment was added.
    /// </summary>
    public static bool PopulateSatisfactionMods(UnitConfig unit, CommentList comments)
    {
      comments.Clear();
      if (unit.satisfaction != null && unit.satisfaction.mods != null)
        foreach(var x in unit.satisfaction.mods)
        {
          IMoveInExplanationProvider expl = x as IMoveInExplanationProvider;
          if (expl != null)
          {
            string sk = SatisfactionUtil.GetMoveInExplanationStringKey(expl);
            comments.Add(Game.serv.loc.GetValue(sk));
          }
        }
      return comments.Count > 0;
    }

    public static bool PopulateNeedTrash(UnitConfig unit, CommentList comments)
    {
      comments.Clear();
      if (unit.trashproduced != null)
        foreach(var x in unit.trashproduced)
        {
          // Any produced item other than trash is labelled as recycling.
          string key = x.item == TrashType.Trash ? "ui.trashproduced.trash" : "ui.trashproduced.recycling";
          comments.Add(Loc.Get(key));
        }
      return comments.Count > 0;
    }

    /// <summary>
    /// One comment per needed service, with a happy face when at least one support peep of that
    /// task type exists anywhere, not necessarily nearby.
    /// </summary>
    public static bool PopulateNeedServices(EntityTemplate candidate, CommentList comments)
    {
      comments.Clear();
      var services = Game.ctx.sim.support.GetNeededServices(candidate);
      if (services != null)
        foreach(ServiceRequestConfig x in services)
        {
          string stringid = SupportTaskUtil.GetExplanationStringKey(x.tasktype);
          bool hasservice = Game.ctx.board.peeppos.GetSupportPeepCounts(x.tasktype) > 0;
          string icon = Loc.Get(hasservice ? "ui.face.superhappy" : "ui.face.neutral");
          comments.Add(Loc.Get("ui.iconline", "icon", icon, "text", Loc.Get(stringid)));
        }
      return comments.Count > 0;
    }

    /// <summary>
    /// True when nothing is needed (null or empty list); false at the first service with no support
    /// peep.
    /// </summary>
    public static bool FindIfAllNeededServicesPresent(EntityTemplate candidate)
    {
      var services = Game.ctx.sim.support.GetNeededServices(candidate);
      if (services != null)
        foreach(ServiceRequestConfig x in services)
        {
          bool hasservice = Game.ctx.board.peeppos.GetSupportPeepCounts(x.tasktype) > 0;
          if (!hasservice)
            return false;         
        }
      return true;
    }
  }
}
