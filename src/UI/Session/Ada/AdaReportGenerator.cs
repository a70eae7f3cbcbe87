using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.UI.Session.Ada {

  /// <summary>
  /// Builds each advisor report as a ReportDataModel. Every call reads live simulation state
  /// through Game.ctx, so each result is a snapshot taken at the moment of the call.
  /// </summary>
  internal static class AdaReportGenerator {

    private static readonly RangeType[] REPORT_UTILS =
      { RangeType.UtilPower, RangeType.UtilPhone, RangeType.UtilCable, RangeType.UtilWater, RangeType.UtilGas, RangeType.UtilHVAC };

    private static readonly RangeType[] REPORT_CLOSETS =
      { RangeType.UtilPower, RangeType.UtilWater };

    /// <summary>
    /// The filter keeps values from Start up to End-1 inclusive, so End itself is never included.
    /// This relies on the enum values of each request group being declared contiguously between its
    /// Start and End markers. Distinct drops the Start marker, which repeats its group's first value.
    /// </summary>
    private static readonly SupportTaskType[] SERVICES_RES =
      Enum.GetValues(typeof(SupportTaskType)).Cast<SupportTaskType>().Where((type) => type >= SupportTaskType.ResidentRequestStart && type <= SupportTaskType.ResidentRequestEnd-1).Distinct().ToArray();

    private static readonly SupportTaskType[] SERVICES_BIZ =
      Enum.GetValues(typeof(SupportTaskType)).Cast<SupportTaskType>().Where((type) => type >= SupportTaskType.BusinessRequestStart && type <= SupportTaskType.BusinessRequestEnd-1).Distinct().ToArray();

    private static readonly SupportTaskType[] SERVICES_HOTEL =
      Enum.GetValues(typeof(SupportTaskType)).Cast<SupportTaskType>().Where((type) => type >= SupportTaskType.HotelRequestStart && type <= SupportTaskType.HotelRequestEnd-1).Distinct().ToArray();

    /// <summary>
    /// This is a scratch map shared by every call to GetInfrastructure. It is filled during one
    /// call and emptied at the end of it, so two overlapping calls would mix their totals.
    /// </summary>
    private static Dictionary<EntityTemplate, InfraSpend> tmp_infra =  new Dictionary<EntityTemplate, InfraSpend>(128);

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetTenantListing() {
      ReportDataModel tenants = new ReportDataModel(
        Loc.Get("adarep.budget"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 30, Loc.Get("adarep.budget.name"),   Loc.Get("adarep.budget.name.mo"),   ReportCell.Alignment.Left),
        new ReportHeaderCell(1,  8, Loc.Get("adarep.budget.rent"),   Loc.Get("adarep.budget.rent.mo"),   ReportCell.Alignment.Right),
        new ReportHeaderCell(2,  5, Loc.Get("adarep.budget.pop"),    Loc.Get("adarep.budget.pop.mo"),    ReportCell.Alignment.Right),
        new ReportHeaderCell(3,  5, Loc.Get("adarep.budget.floor"),  Loc.Get("adarep.budget.floor.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(4,  5, Loc.Get("adarep.budget.age"),    Loc.Get("adarep.budget.age.mo"),    ReportCell.Alignment.Right)
      );

      EntityManager entityMan = Game.ctx.entityman;

      // The cached unit collection is enumerated directly rather than copied. Nothing in these
      // loops adds or removes units.
      var entries = entityMan.GetCachedUnitEntitiesUnsafe().Values;

      foreach (Entity entry in entries) {

        var unit = entry.components.unit;
        var wp   = entry.components.workplace;
        var res  = entry.components.residence;
        if (wp == null && res == null) {
          continue;
        }

        // A workplace wins over a residence. For a workplace the figure is the configured worker
        // count, not the workers present. For a residence it is the current resident count.
        int population = wp != null ? (int)wp.config.GetWorkerCount() : res != null ? res.ResidentCount : 0;

        tenants.AddCells(
          new ReportCell(30, unit.GetInstanceOrCategoryName(),  ReportCell.Alignment.Left),
          new ReportCell(8,  unit.GetRentContractualActuallyPaid()),
          new ReportCell(5,  population),
          new ReportCell(5,  entry.data.placement.gridpos.y),
          new ReportCell(5,  (int)entry.data.unit.GetUnitAgeInDays())
        );
      }

      return tenants;
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetTenantOverview() {
      ReportDataModel tenants = new ReportDataModel(
        Loc.Get("adarep.tenants"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 30, Loc.Get("adarep.tenants.type"),   Loc.Get("adarep.tenants.type.mo"),    ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 12, Loc.Get("adarep.tenants.count"),  Loc.Get("adarep.tenants.count.mo"),   ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 12, Loc.Get("adarep.tenants.rent"),   Loc.Get("adarep.tenants.rent.mo"),    ReportCell.Alignment.Right)
      );

      EntityManager  entityMan = Game.ctx.entityman;

      var entries = entityMan.GetCachedUnitEntitiesUnsafe().Values;

      var offices = new TenantRowDetail();
      var cafes   = new TenantRowDetail();
      var retail  = new TenantRowDetail();
      var bills   = new TenantRowDetail();
      var flats   = new TenantRowDetail();

      // Rents come from today's ledger entries, while the counts in the next loop come from the
      // units that exist now. A tenant that left today can therefore add rent to a row without
      // adding to its count.
      foreach (var ledger in Game.ctx.sim.player.history.today.entries) {
        Money rent = (Money)ledger.amt;
        if (rent == Money.ZERO) { continue; }

        // Id 0 marks a ledger entry that is not tied to any entity, so it cannot be assigned to a
        // tenant row.
        if (ledger.id == 0) { continue; }

        // Only the template is used, so one row gathers every instance of a kind. Entries whose
        // entity no longer exists are dropped.
        EntityTemplate entity = entityMan.Find(ledger.id)?.config; // search all entities
        if (entity == null) { continue; }

        // The checks run in a fixed order: office, then residence, then service. A template with
        // more than one of these is counted once, under the first match.
        if (entity.office != null) {
          offices.rents += rent;
        }
        else if (entity.residence != null) {
          flats.rents += rent;
        }
        else if (entity.service != null) {
          // Service types other than these three add to no row.
          switch (entity.service.servicetype) {
            case ScoringType.Restaurant:
              cafes.rents +=rent;
              break;
            case ScoringType.Retail:
              retail.rents += rent;
              break;
            case ScoringType.Service:
              bills.rents += rent;
              break;
          }
        }
      }

      foreach (var entry in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {

        EntityTemplate template = entry.config;
        if (template.office != null) {
          offices.count++;
        }
        else if (template.residence != null) {
          flats.count++;
        }
        else if (template.service != null) {
          switch (template.service.servicetype) {
            case ScoringType.Restaurant:
              cafes.count++;
              break;
            case ScoringType.Retail:
              retail.count++;
              break;
            case ScoringType.Service:
              bills.count++;
              break;
            default:
              break;
          }
        }
      }

      // Row order here is the display order, because the model is created with InitialSortNone.
      tenants.AddCells(Make("adarep.tenants.rowoffices",      offices));
      tenants.AddCells(Make("adarep.tenants.rowrestaurants",  cafes));
      tenants.AddCells(Make("adarep.tenants.rowretail",       retail));
      tenants.AddCells(Make("adarep.tenants.rowapartments",   flats));
      tenants.AddCells(Make("adarep.tenants.rowservices",     bills));

      return tenants;
    }

    private static ReportCell[] Make(string lockey,TenantRowDetail detail) {
      return new ReportCell[] {
        new ReportCell(30, Loc.Get(lockey), ReportCell.Alignment.Left),
        new ReportCell(12, detail.count),
        new ReportCell(12, detail.rents)
      };
    }

    private class TenantRowDetail {
      public int count;
      public Money rents;
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetBudgetOverview() {
      var model = new ReportDataModel(
        Loc.Get("adarep.cashover"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 30, Loc.Get("adarep.cashover.trans"), Loc.Get("adarep.cashover.trans.mo"), ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 15, Loc.Get("adarep.cashover.y"),     Loc.Get("adarep.cashover.y.mo"),     ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 15, Loc.Get("adarep.cashover.t"),     Loc.Get("adarep.cashover.t.mo"),     ReportCell.Alignment.Right)
      );

      DailyLedger today = Game.ctx.sim.player.history.today;
      DailyLedger yesterday = Game.ctx.sim.player.history.yesterday;

      // Each row pairs yesterday's total with today's, matching the column order of the header:
      // yesterday first, then today.
      model.AddCells(
        new ReportCell(30,  Loc.Get("adarep.cashover.rrev"),  ReportCell.Alignment.Left),
        new ReportCell(15,  yesterday.SumRecurRevs()),
        new ReportCell(15,  today.SumRecurRevs())
      );

      model.AddCells(
        new ReportCell(30,  Loc.Get("adarep.cashover.ropx"),  ReportCell.Alignment.Left),
        new ReportCell(15,  yesterday.SumRecurExps()),
        new ReportCell(15,  today.SumRecurExps())
      );

      model.AddCells(
        new ReportCell(30,  Loc.Get("adarep.cashover.orev"),  ReportCell.Alignment.Left),
        new ReportCell(15,  yesterday.SumOtherRevs()),
        new ReportCell(15,  today.SumOtherRevs())
      );

      model.AddCells(
        new ReportCell(30,  Loc.Get("adarep.cashover.oexp"),  ReportCell.Alignment.Left),
        new ReportCell(15,  yesterday.SumOtherExps()),
        new ReportCell(15,  today.SumOtherExps())
      );

      return model;
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetBudgetDetails() {
      ReportDataModel model = new ReportDataModel(
        Loc.Get("adarep.cashflow"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell( 0, 30, Loc.Get("adarep.cashflow.source"), Loc.Get("adarep.cashflow.source.mo"), ReportCell.Alignment.Left),
        new ReportHeaderCell( 1, 12, Loc.Get("adarep.cashflow.revs"),   Loc.Get("adarep.cashflow.revs.mo"),   ReportCell.Alignment.Right),
        new ReportHeaderCell( 2, 12, Loc.Get("adarep.cashflow.exps"),   Loc.Get("adarep.cashflow.exps.mo"),   ReportCell.Alignment.Right),
        new ReportHeaderCell( 3, 12, Loc.Get("adarep.cashflow.other"),  Loc.Get("adarep.cashflow.other.mo"),  ReportCell.Alignment.Right)
      );

      EntityManager  entityMan = Game.ctx.entityman;

      var offices = new BudgetDetail();
      var cafes   = new BudgetDetail();
      var retail  = new BudgetDetail();
      var bills   = new BudgetDetail();
      var flats   = new BudgetDetail();
      var art     = new BudgetDetail();
      var infra   = new BudgetDetail();
      var utils   = new BudgetDetail();
      var loans   = new BudgetDetail();
      var build   = new BudgetDetail();
      var revamp  = new BudgetDetail();
      var hotelrm = new BudgetDetail();
      var casino  = new BudgetDetail();
      var event1  = new BudgetDetail();
      var event2  = new BudgetDetail();
      var other   = new BudgetDetail();

      // Entries that carry an entity id are routed by the entity's template. Entries with id 0 are
      // routed by their ledger reason in the switch below.
      foreach (var ledger in Game.ctx.sim.player.history.today.entries) {
        Money amt = (Money)ledger.amt;
        if (amt == Money.ZERO) { continue; }

        if (ledger.id != 0) {
          EntityTemplate template = entityMan.Find(ledger.id)?.config;
          // An id whose entity is gone still counts, but only as a one-time amount in the "other"
          // row.
          if (template == null) {
            other.AddOneTime(amt); continue;
          }

          // Hotel rooms are tested before office, residence and service. Their amounts always go
          // to the one-time column, never to rents or costs.
          if (template.hotelroom != null) { hotelrm.AddOneTime(amt); }

          else if (template.office    != null)       { offices.AddRecurring(amt); }
          else if (template.residence != null)       { flats  .AddRecurring(amt); }
          else if (template.service   != null) {
            switch (template.service.servicetype) {
              case ScoringType.Restaurant : cafes  .AddRecurring(amt); break;
              case ScoringType.Retail     : retail .AddRecurring(amt); break;
              case ScoringType.Service    : bills  .AddRecurring(amt); break;
              case ScoringType.Casino     : casino .AddRecurring(amt); break;
              default                     : other  .AddRecurring(amt); break;
            }
          }
          else if (template.selection.mode == SelectionMode.Deco) { art   .AddRecurring(amt); }
          else                                                    { infra .AddRecurring(amt); }

          // This skips the reason switch, so an entity-tied entry is never counted twice.
          continue;
        }

        // Reasons not listed fall into the one-time column of the "other" row. Recurring reasons
        // are split by sign into revenue and cost.
        switch (ledger.r) {
          case Reason.EventBookingExpense : event2.AddOneTime(amt); break;
          case Reason.EventRevenues       : event1.AddOneTime(amt); break;
          case Reason.HotelRevenues       : hotelrm.AddOneTime(amt); break;
          case Reason.BuildCost           : build.AddOneTime(amt); break;
          case Reason.LoanPayments        : loans.AddRecurring(amt); break;
          case Reason.Utilities           : utils.AddRecurring(amt); break;
          case Reason.OtherOpx            : other.AddRecurring(amt); break;
          case Reason.Renovations         : revamp.AddOneTime(amt); break;
          default                         : other.AddOneTime(amt); break;
        }
      }

      model.AddCells(Make("adarep.cashflow.rowoffices",       offices));
      model.AddCells(Make("adarep.cashflow.rowrestaurants",   cafes));
      model.AddCells(Make("adarep.cashflow.rowretail",        retail));
      model.AddCells(Make("adarep.cashflow.rowapartments",    flats));
      model.AddCells(Make("adarep.cashflow.rowservices",      bills));
      model.AddCells(Make("adarep.cashflow.rowart",           art));
      model.AddCells(Make("adarep.cashflow.rowinfra",         infra));
      model.AddCells(Make("adarep.cashflow.rowutils",         utils));
      model.AddCells(Make("adarep.cashflow.rowloans",         loans));
      model.AddCells(Make("adarep.cashflow.rowbuild",         build));
      model.AddCells(Make("adarep.cashflow.rowrenov",         revamp));
      // The hotel, casino and event rows are only shown when EP1 is enabled. Amounts gathered into
      // them stay out of the "other" row either way.
      if (Game.settings.isEP1Enabled()) {
        model.AddCells(Make("adarep.cashflow.rowhotelrevs",     hotelrm));
        model.AddCells(Make("adarep.cashflow.rowcasinos",       casino));
        model.AddCells(Make("adarep.cashflow.roweventrevs",     event1));
        model.AddCells(Make("adarep.cashflow.roweventexps",     event2));
      }
      // "Other" is added last so it follows every specific row, including the EP1 rows.
      model.AddCells(Make("adarep.cashflow.rowother",         other));

      return model;
    }

    private static ReportCell[] Make(string lockey, BudgetDetail detail) {
      return new ReportCell[] {
        new ReportCell(30, Loc.Get(lockey), ReportCell.Alignment.Left),
        new ReportCell(12, detail.rents),
        new ReportCell(12, detail.costs),
        new ReportCell(12, detail.other)
      };
    }

    /// <summary>
    /// Holds one cashflow row. rents collects recurring income, costs collects recurring expense as
    /// negative amounts, and other collects one-time amounts of either sign.
    /// </summary>
    private class BudgetDetail {
      public Money rents = Money.ZERO;
      public Money costs = Money.ZERO;
      public Money other = Money.ZERO;

      /// <summary>
      /// One-time amounts are kept with their sign. For example, a build cost of -500 and a refund
      /// of +200 give other = -300.
      /// </summary>
      public void AddOneTime(Money amt) {
        other += amt;
      }

      /// <summary>
      /// The sign decides the column. For example, +120 rent goes to rents and -40 upkeep goes to
      /// costs. Zero never arrives here because callers skip zero entries.
      /// </summary>
      public void AddRecurring(Money amt) { // recur rev and recur op ex
        if (amt >= Money.ZERO) { rents += amt; }
        else                   { costs += amt; }
      }
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetUtilities() {
      ReportDataModel model = new ReportDataModel(
        Loc.Get("adarep.utils"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 15, Loc.Get("adarep.utils.type"),      Loc.Get("adarep.utils.type.mo"),      ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.utils.cap"),       Loc.Get("adarep.utils.cap.mo"),       ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 10, Loc.Get("adarep.utils.usage"),     Loc.Get("adarep.utils.usage.mo"),     ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 13, Loc.Get("adarep.utils.cost"),      Loc.Get("adarep.utils.cost.mo"),      ReportCell.Alignment.Right),
        new ReportHeaderCell(4, 10, Loc.Get("adarep.utils.customers"), Loc.Get("adarep.utils.customers.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(5, 10, Loc.Get("adarep.utils.status"),    Loc.Get("adarep.utils.status.mo"),    ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;
      InfrastructureManager infrastructure = sim.infra;

      var units = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;

      // One row per utility in REPORT_UTILS, in array order. Status is "needed" only when demand
      // strictly exceeds supply.
      foreach (var type in REPORT_UTILS) {
        float available = infrastructure.stats.GetAvailable(type);
        float needed    = infrastructure.stats.GetNeeded   (type);
        bool  lacking   = needed > available;

        // Counts the units that need a positive amount of this utility. Units with zero need are
        // not consumers.
        int consumers = units
          .Select((ent) => ent.components.unit.GetUtilityNeeded(type))
          .Where(need => need > 0)
          .Count();

        // Only meter closets that supply this utility add to its cost. Each closet's operating
        // expense is cut to an int before the sum, so fractions are dropped per closet.
        Money costs = new Money(units
          .Where((ent) => ent.config.closet != null && ent.config.closet.IsMeter() && ent.components.closet.ProvidesUtilityOfType(type))
          .Select((ent) => (int)ent.components.closet.GetUtilitiesOpx())
          .Sum());

        model.AddCells(
          new ReportCell(15, Loc.UtilityName(type), ReportCell.Alignment.Left),
          new ReportCell(10, available, 1),
          new ReportCell(10, needed,    1),
          new ReportCell(13, costs),
          new ReportCell(10, consumers),
          new ReportCell(10, Loc.Get(!lacking ? "adarep.utils.status.ok" : "adarep.utils.status.needed"), ReportCell.Alignment.Right)
        );
      }

      // Wiring and plumbing closets are the non-meter closets. They get their own rows after the
      // utility rows.
      foreach (var type in REPORT_CLOSETS) {
        // The query is deferred, so Count and the cost sum each walk the units again.
        var meters = units.Where((ent) => ent.config.closet != null && !ent.config.closet.IsMeter() && ent.components.closet.ProvidesUtilityOfType(type));
        int count = meters.Count();

        Money costs = new Money(meters
          .Select((ent) => (int)ent.components.closet.GetUtilitiesOpx())
          .Sum());

        model.AddCells(
          new ReportCell(15, Loc.Get(type == RangeType.UtilPower ? "adarep.utils.closet.wiring" : "adarep.utils.closet.plumbing"), ReportCell.Alignment.Left),
          new ReportCell(10, count),
          new ReportCell(10, count),
          new ReportCell(13, costs),
          new ReportCell(10, 0),
          new ReportCell(10, string.Empty,  ReportCell.Alignment.Left)
        );
      }

      return model;
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetServices() {
      ReportDataModel model = new ReportDataModel(
        Loc.Get("adarep.services"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 25, Loc.Get("adarep.services.name"),   Loc.Get("adarep.services.name.mo"),   ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 8, Loc.Get("adarep.services.count"),  Loc.Get("adarep.services.count.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 8, Loc.Get("adarep.services.calls"),  Loc.Get("adarep.services.calls.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 8, Loc.Get("adarep.services.filled"), Loc.Get("adarep.services.filled.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(4, 8, Loc.Get("adarep.services.missed"), Loc.Get("adarep.services.missed.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(5, 8, Loc.Get("adarep.services.status"), Loc.Get("adarep.services.status.mo"), ReportCell.Alignment.Right)
      );

      // Rows run business, then resident, then hotel, each in enum order.
      foreach (var type in SERVICES_BIZ) {
        model.AddCells(Make(type));
      }

      foreach (var type in SERVICES_RES) {
        model.AddCells(Make(type));
      }

      if (Game.settings.isEP1Enabled()) {
        foreach (var type in SERVICES_HOTEL) {
          // The event performance task is left out of the hotel rows.
          if (type == SupportTaskType.TaskEventPerformance) { continue; }
          model.AddCells(Make(type));
        }
      }

      return model;
    }

    private static ReportCell[] Make(SupportTaskType type) {
      var supportmgr = Game.ctx.sim.support;
      // Fresh lists are passed in for the manager to fill. The first provider template names the
      // row.
      var entities = supportmgr.FindSupportTaskProviderEntities(type, new List<Entity>());
      var templates = supportmgr.FindSupportTaskProviderTemplates(type, new List<string>());
      EntityTemplate template = templates.Count <= 0 ? null : Game.ctx.entityman.FindTemplate(templates[0]);

      var today     = supportmgr.data.today;
      var yesterday = supportmgr.data.yesterday;

      // Calls, completions and timeouts each cover today plus yesterday, a two-day window.
      int calls = today    .GetCount(SupportTaskHistory.TaskStatus.Added,     type) +
                  yesterday.GetCount(SupportTaskHistory.TaskStatus.Added,     type);
      int filled= today    .GetCount(SupportTaskHistory.TaskStatus.Completed, type) +
                  yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, type);
      int timed = today    .GetCount(SupportTaskHistory.TaskStatus.TimedOut,  type) +
                  yesterday.GetCount(SupportTaskHistory.TaskStatus.TimedOut,  type);

      bool exists   = Game.ctx.sim.support.IsServiceUnitAvailable(type);
      // The status stays blank unless some call timed out. In that case it reads "needed" when no
      // provider is available, and "add more" otherwise.
      string status = timed == 0 ? string.Empty :
                                   (!exists ? Loc.Get("adarep.services.status.needed") :
                                              Loc.Get("adarep.services.status.addmore"));
      if (template == null) {
        Logger.Warning("Missing service for task type " + type);
      }

      return new ReportCell[] {
        new ReportCell(25, template == null ? type.ToString() : Loc.Get(template.service.servicecat ?? template.unit.loccat ?? template.unit.locname), ReportCell.Alignment.Left),
        new ReportCell(8,  entities == null ? 0 : entities.Count),
        new ReportCell(8,  calls),
        new ReportCell(8,  filled),
        new ReportCell(8,  timed),
        new ReportCell(8,  status, ReportCell.Alignment.Right)
      };
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetInfrastructure() {
      var model = new ReportDataModel(
        Loc.Get("adarep.infra"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 30, Loc.Get("adarep.infra.type"),  Loc.Get("adarep.infra.type.mo"),  ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 12, Loc.Get("adarep.infra.count"),  Loc.Get("adarep.infra.count.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 12, Loc.Get("adarep.infra.total"),  Loc.Get("adarep.infra.total.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 12, Loc.Get("adarep.infra.each"),   Loc.Get("adarep.infra.each.mo"),   ReportCell.Alignment.Right)
      );

      EntityManager  entityMan = Game.ctx.entityman;

      var ledgerEntries = Game.ctx.sim.player.history.today.entries;

      // This zero-valued seed is returned by FindOrDefault for templates not yet in the map.
      InfraSpend spend = new InfraSpend();
      foreach (var entry in ledgerEntries) {
        Money amt = (Money)entry.amt;
        if (amt == Money.ZERO) { continue; }

        if (entry.id != 0) {
          var ent = entityMan.Find(entry.id);
          var template = ent?.config;
          if (template == null) { continue; }

          // Offices, residences, services, hotel rooms and decor are excluded. Only the remaining
          // templates count as infrastructure, matching the infra row of the cashflow report.
          if (template.office != null || template.residence != null || template.service != null || template.hotelroom != null || template.selection.mode == SelectionMode.Deco) { continue; } // ignore commercial, deco, residential, service bills

          // The map is keyed by template, so all instances of one kind share a row.
          var summ = DictionaryUtil.FindOrDefault(tmp_infra, ent.config, spend);
          // InfraSpend is a struct, and Increment returns a new value, so the result must be
          // stored back or the count is lost. For example, entries of -50 and -30 give count 2 and
          // spend -80.
          tmp_infra[ent.config] = summ.Increment(amt);
        }
      }

      foreach (var entry in tmp_infra) {
        model.AddCells(
          new ReportCell(30, entry.Key.unit.GetLocalizedCategoryOrName(), ReportCell.Alignment.Left),
          new ReportCell(12, entry.Value.count),
          new ReportCell(12, entry.Value.spend),
          new ReportCell(12, new Money((int)entry.Value.spend / Math.Max(1f, entry.Value.count)))
        );
      }
      // The shared map is emptied so the next call starts from nothing.
      tmp_infra.Clear();

      return model;
    }

    /// <summary>
    /// Holds the entry count and summed amount for one infrastructure template.
    /// </summary>
    private struct InfraSpend {
      public int count;
      public Money spend;

      public InfraSpend Increment(Money amt) {
        return new InfraSpend { count = count + 1, spend = spend + amt };
      }
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetPopulation() {
      ReportDataModel pop = new ReportDataModel(
        Loc.Get("adarep.peeps"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 15, Loc.Get("adarep.peeps.type"),   Loc.Get("adarep.peeps.type.mo"),   ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 7,  Loc.Get("adarep.peeps.count"),  Loc.Get("adarep.peeps.count.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 13, Loc.Get("adarep.peeps.happy"),  Loc.Get("adarep.peeps.happy.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 5,  Loc.Get("adarep.peeps.ok"),     Loc.Get("adarep.peeps.ok.mo"),     ReportCell.Alignment.Right),
        new ReportHeaderCell(4, 5,  Loc.Get("adarep.peeps.sad"),    Loc.Get("adarep.peeps.sad.mo"),    ReportCell.Alignment.Right),
        new ReportHeaderCell(5, 10, Loc.Get("adarep.peeps.adults"), Loc.Get("adarep.peeps.adults.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(6, 10, Loc.Get("adarep.peeps.kids"),   Loc.Get("adarep.peeps.kids.mo"),   ReportCell.Alignment.Right)
      );

      EntityManager  entityMan = Game.ctx.entityman;

      var allLocations = entityMan.GetCachedUnitEntitiesUnsafe().Values;
      var workplaces = allLocations.Where((ent) => ent.config.workplace != null).ToList();
      // These ids come from every workplace's worker list. The lists below pick out office,
      // restaurant, retail and service staff.
      var workIds1 = workplaces.SelectMany((ent) => ent.data.workplace.workers).Select((data) => data.id).ToList();
      var workIds2 = workplaces.Where((ent) => ent.config.office != null).SelectMany((ent) => ent.data.workplace.workers).Select((data) => data.id).ToList();
      var workIds3 = workplaces.Where((ent) => ent.config.service != null && ent.config.service.servicetype == ScoringType.Restaurant).SelectMany((ent) => ent.data.workplace.workers).Select((data) => data.id).ToList();
      var workIds4 = workplaces.Where((ent) => ent.config.service != null && ent.config.service.servicetype == ScoringType.Retail).SelectMany((ent) => ent.data.workplace.workers).Select((data) => data.id).ToList();
      var workIds5 = workplaces.Where((ent) => ent.config.service != null && ent.config.service.servicetype == ScoringType.Service).SelectMany((ent) => ent.data.workplace.workers).Select((data) => data.id).ToList();

      // Residences with no resident list are skipped.
      var resIds = allLocations.Where((ent) => ent.data.residence != null && ent.data.residence.residents != null).SelectMany((ent) => ent.data.residence.residents.peeps).Select((data) => data.id).ToList();
      var hotelGuests = Game.ctx.entityman.GetCachedPeepEntitiesUnsafe().Where(e => e.config.peep.isHotelGuest).Select(e => e.id).ToList();

      // "Other" means workers of workplaces outside the four named kinds, with residents and hotel
      // guests also removed. For example, a worker on staff at a lobby and an office appears only
      // in the office row.
      var visitors = new HashSet<int>(workIds1);
      visitors.ExceptWith(workIds2);
      visitors.ExceptWith(workIds3);
      visitors.ExceptWith(workIds4);
      visitors.ExceptWith(workIds5);
      visitors.ExceptWith(resIds);
      visitors.ExceptWith(hotelGuests);
      var visitorData = visitors.ToList();

      // The same peep may appear in several rows, for example a resident who also works in an
      // office.
      pop.AddCells(Make(resIds,        "adarep.peeps.rowapartments"));
      pop.AddCells(Make(workIds2,      "adarep.peeps.rowoffices"));
      pop.AddCells(Make(workIds3,      "adarep.peeps.rowrestaurants"));
      pop.AddCells(Make(workIds4,      "adarep.peeps.rowretail"));
      pop.AddCells(Make(workIds5,      "adarep.peeps.rowservices"));
      pop.AddCells(Make(hotelGuests,   "adarep.peeps.rowhotelguests"));
      pop.AddCells(Make(visitorData,   "adarep.peeps.rowother"));

      return pop;
    }

    private static ReportCell[] Make(List<int> ids, string lockey) {
      var entities = Game.ctx.entityman;
      int happy = 0;
      int ok    = 0;
      int bad3  = 0;
      int adult = 0;
      int child = 0;

      // Ids with no live entity are skipped for the mood and age columns. The count column still
      // uses ids.Count, so it can be higher than happy + ok + sad.
      foreach (var peep in ids.Select(entities.Find).Where((e) => e != null)) {
        float bliss = peep.data.peep.happiness.current;
        // Happiness at or above HappinessGood is happy, below HappinessBad is sad, and anything in
        // between is ok.
        if (bliss >= PeepConstants.HappinessGood)     { happy++; }
        else if (bliss < PeepConstants.HappinessBad)  { bad3++;  }
        else                                          { ok++;    }
        if (peep.config.peep.child)   { child++; }
        else                          { adult++; }
      }

      return new ReportCell[] {
        new ReportCell(15, Loc.Get(lockey), ReportCell.Alignment.Left),
        new ReportCell(7,  ids.Count),
        new ReportCell(13, happy),
        new ReportCell(5,  ok),
        new ReportCell(5,  bad3),
        new ReportCell(10, adult),
        new ReportCell(10, child)
      };
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetVisitors() {
      var model = new ReportDataModel(
        Loc.Get("adarep.visitors"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 20, Loc.Get("adarep.visitors.type"),      Loc.Get("adarep.visitors.type.mo"),      ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.visitors.potential"), Loc.Get("adarep.visitors.potential.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 10, Loc.Get("adarep.visitors.actual"),    Loc.Get("adarep.visitors.actual.mo"),    ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;
      var all = sim.spawners.CollateSpawnHistory();

      // services is a deferred query over the spawn history. It is reused by the restaurant,
      // retail and service sums below.
      var services            = all.Where(entry => entry.Key.config.service   != null);
      // This totals every spawner, not just services. "Other" is that total minus the five named
      // groups.
      var servicesTotal       = AddAll(all);
      var offices             = AddAll(all.Where(entry => entry.Key.config.office != null));
      var interior            = AddAll(all.Where(entry => entry.Key.config.selection.mode == SelectionMode.Deco));
      var restaurants         = AddAll(services.Where(entry => entry.Key.config.service.servicetype == ScoringType.Restaurant));
      var retail              = AddAll(services.Where(entry => entry.Key.config.service.servicetype == ScoringType.Retail));
      var bills               = AddAll(services.Where(entry => entry.Key.config.service.servicetype == ScoringType.Service));
      var leftover            = new SpawningHistoryStats {
        spawned = servicesTotal.spawned - (offices.spawned + interior.spawned + restaurants.spawned + retail.spawned + bills.spawned),
        failed  = servicesTotal.failed  - (offices.failed  + interior.failed  + restaurants.failed  + retail.failed  + bills.failed )
      };

      model.AddCells(Make(offices,       "adarep.visitors.rowoffices"));
      model.AddCells(Make(restaurants,   "adarep.visitors.rowrestaurants"));
      model.AddCells(Make(retail,        "adarep.visitors.rowretail"));
      model.AddCells(Make(bills,         "adarep.visitors.rowservices"));
      model.AddCells(Make(interior,      "adarep.visitors.rowart"));
      model.AddCells(Make(leftover,      "adarep.visitors.rowother"));

      return model;
    }

    /// <summary>
    /// Potential counts every spawn attempt, successful or failed. Actual counts only successful
    /// spawns. For example, 8 spawned and 2 failed give 10 potential and 8 actual.
    /// </summary>
    private static ReportCell[] Make(SpawningHistoryStats stats, string lockey) {
      return new ReportCell[] {
        new ReportCell(20, Loc.Get(lockey), ReportCell.Alignment.Left),
        new ReportCell(10, stats.spawned + stats.failed),
        new ReportCell(10, stats.spawned)
      };
    }

    private static SpawningHistoryStats AddAll(IEnumerable<KeyValuePair<Entity, SpawningHistoryStats>> data) {
      var iter = data.GetEnumerator();
      // Aggregate without a seed throws on an empty sequence, so an empty input returns a zeroed
      // stats value instead.
      if (!iter.MoveNext()) { return new SpawningHistoryStats(); }
      return data.Select(pair => pair.Value).Aggregate(SpawningHistoryStats.Add);
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetPeepFeedback() {
      // Seeding from the scenario seed makes the same thought pick the same text variant every
      // time the report opens.
      var xo = new MideTra.Math.Xorshift();
      xo.Init(Game.ctx.scenario.rngseed*123);

      ReportDataModel feedback = new ReportDataModel(
        Loc.Get("adarep.feedback"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 6,  Loc.Get("adarep.feedback.count"),   Loc.Get("adarep.feedback.count.mo"),   ReportCell.Alignment.Right),
        new ReportHeaderCell(1, 6,  Loc.Get("adarep.feedback.type"),    Loc.Get("adarep.feedback.type.mo"),    ReportCell.Alignment.Left),
        new ReportHeaderCell(2, 55, Loc.Get("adarep.feedback.thought"), Loc.Get("adarep.feedback.thought.mo"), ReportCell.Alignment.Left)
      );

      var sim = Game.ctx.sim;
      var peeps = sim.peeps;

      foreach (var entry in peeps.CollatePeepThoughts()) {
        int category = peeps.GetThoughtCategory(entry.thought);
        // Category 0 thoughts are left out. A negative category is marked with a frowning flag.
        if (category == 0) { continue; }

        string thought = Loc.PeepThought(entry.thought, xo);
        string negativeFlag = category < 0 ? "  :(" : "    ";

        feedback.AddCells(
          new ReportCell(6,  entry.count),
          new ReportCell(6,  negativeFlag, ReportCell.Alignment.Left),
          new ReportCell(55, thought, ReportCell.Alignment.Left)
        );
      }

      return feedback;
    }

    // ---------------------------------------------------------------------------------------------
    public static ReportDataModel GetArt() {
      var art = new ReportDataModel(
        Loc.Get("adarep.art"),
        ReportDataModel.Options.InitialSortAscending,
        new ReportHeaderCell(0, 30, Loc.Get("adarep.art.name"),     Loc.Get("adarep.art.name.mo"),     ReportCell.Alignment.Left),
        new ReportHeaderCell(1,  7, Loc.Get("adarep.art.floor"),    Loc.Get("adarep.art.floor.mo"),    ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 10, Loc.Get("adarep.art.prestige"), Loc.Get("adarep.art.prestige.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 10, Loc.Get("adarep.art.cost"),     Loc.Get("adarep.art.cost.mo"),     ReportCell.Alignment.Right),
        new ReportHeaderCell(4, 10, Loc.Get("adarep.art.visitors"), Loc.Get("adarep.art.visitors.mo"), ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;

      var allUnits = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
      // Units without a selection config are skipped before the mode is read.
      var art_deco = allUnits.Where(e => e.config.selection != null && e.config.selection.mode == SelectionMode.Deco);
      var totals = sim.spawners.CollateSpawnByTarget();

      foreach (var item in art_deco) {
        // Decor without a prestige component shows 0.0.
        float prestige = (item.components.prestige != null) ? item.components.prestige.FindCurrentPrestige() : 0;
        // Decor that no spawner targeted shows 0 visitors.
        int spawns = DictionaryUtil.FindOrDefault(totals, item.id, 0);

        art.AddCells(
          new ReportCell(30, item.config.unit.GetLocalizedNameOrCategory(), ReportCell.Alignment.Left),
          new ReportCell( 7, item.data.placement.gridpos.y),
          new ReportCell(10, prestige.ToString("0.0"), ReportCell.Alignment.Right),
          new ReportCell(10, item.components.unit.GetOperatingExpenses()),
          new ReportCell(10, spawns)
        );
      }

      return art;
    }

    public static ReportDataModel GetPrestige() {
      var prestige = new ReportDataModel(
        Loc.Get("adarep.prestige"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 10, Loc.Get("adarep.prestige.amount"), Loc.Get("adarep.prestige.amount.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(1,  1, " ",                                Loc.Get("adarep.prestige.source.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(1, 55, Loc.Get("adarep.prestige.source"), Loc.Get("adarep.prestige.source.mo"), ReportCell.Alignment.Left)
      );

      var data = Game.ctx.sim.prestige.data;
      var pop = Game.ctx.sim.prestige.GetCurrentPrestigeBucket();

      // Rows appear in this order. The population line shows the next prestige bucket's value from
      // pop.i2.
      var sources = new List<global::Game.Util.Tuple<float, string>> {
        global::Game.Util.Tuple<float,string>.Make(data.frompopulation, Loc.Get("adarep.prestige.frompop", "nextpop", pop.i2)),
        global::Game.Util.Tuple<float,string>.Make(data.fromunits,      Loc.Get("adarep.prestige.fromunits")),
        global::Game.Util.Tuple<float,string>.Make(data.fromgrants,     Loc.Get("adarep.prestige.fromgrants")),
        global::Game.Util.Tuple<float,string>.Make(data.frompenalties,  Loc.Get("adarep.prestige.frompenalties")),
        global::Game.Util.Tuple<float,string>.Make(data.fromhotels,     Loc.Get("adarep.prestige.fromhotels"))
      };

      foreach (var entry in sources) {
        string prestigeString = entry.i1.ToString("0.0");

        prestige.AddCells(
          new ReportCell(10, prestigeString, ReportCell.Alignment.Right),
          new ReportCell( 1, string.Empty,   ReportCell.Alignment.Left),
          new ReportCell(65, entry.i2,       ReportCell.Alignment.Left)
        );
      }

      return prestige;
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetHotelRooms() {
      ReportDataModel model = new ReportDataModel(
        Loc.Get("adarep.hotelrooms"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 25, Loc.Get("adarep.hotelrooms.type"),  Loc.Get("adarep.hotelrooms.type.mo"), ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.hotelrooms.count"), Loc.Get("adarep.hotelrooms.count.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 10, Loc.Get("adarep.hotelrooms.rate"),  Loc.Get("adarep.hotelrooms.rate.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 10, Loc.Get("adarep.hotelrooms.occ"),   Loc.Get("adarep.hotelrooms.occ.mo"),   ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;
      var hotel = sim.hotel;
      var stats = hotel.GenerateAllStats();

      foreach (var category in stats.allcategories.Values) {
        // The rate is computed for each room definition, not read from a particular room.
        var rate = hotel.ComputeRoomRate(category.def);
        model.AddCells(
          new ReportCell(25, category.def.GetRoomName(), ReportCell.Alignment.Left),
          new ReportCell(10, category.total),
          new ReportCell(10, rate),
          new ReportCell(10, Loc.Percentage(category.occupiedrate), ReportCell.Alignment.Right)
        );
      }

      return model;
    }

    // ---------------------------------------------------------------------------------------------
    internal static ReportDataModel GetHotelRevs() {
      ReportDataModel model = new ReportDataModel(
        Loc.Get("adarep.hotelrevs"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 25, Loc.Get("adarep.hotelrevs.type"),  Loc.Get("adarep.hotelrevs.type.mo"),  ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.hotelrevs.count"), Loc.Get("adarep.hotelrevs.count.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 10, Loc.Get("adarep.hotelrevs.rate"),  Loc.Get("adarep.hotelrevs.rate.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(3, 10, Loc.Get("adarep.hotelrevs.total"), Loc.Get("adarep.hotelrevs.total.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(4, 10, Loc.Get("adarep.hotelrevs.each"),  Loc.Get("adarep.hotelrevs.each.mo"), ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;
      var hotel = sim.hotel;
      var stats = hotel.GenerateAllStats();

      foreach (var category in stats.allcategories.Values) {
        var rate = hotel.ComputeRoomRate(category.def);
        // The revenue column is yesterday's revenue, so a room type added today shows little or
        // nothing.
        var yestday = hotel.data.dailyrevs.GetYesterdaysRevs(category.def);
        // This guards against zero rooms. For example, 300 across 4 rooms gives 75 each.
        var each= category.total != 0 ? new Money((float)yestday / category.total) : new Money(0);
        model.AddCells(
          new ReportCell(25, category.def.GetRoomName(), ReportCell.Alignment.Left),
          new ReportCell(10, category.total),
          new ReportCell(10, rate),
          new ReportCell(10, yestday),
          new ReportCell(10, each)
        );
      }

      return model;
    }

    internal static ReportDataModel GetHotelRoomRatings() {
      ReportDataModel model = new ReportDataModel(
        Loc.Get("adarep.hotelroomratings"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 25, Loc.Get("adarep.hotelroomratings.type"),  Loc.Get("adarep.hotelroomratings.type.mo"),  ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.hotelroomratings.count"), Loc.Get("adarep.hotelroomratings.count.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.hotelroomratings.total"), Loc.Get("adarep.hotelroomratings.total.mo"), ReportCell.Alignment.Right),
        new ReportHeaderCell(2,  7, Loc.Get("adarep.hotelroomratings.pos"),   Loc.Get("adarep.hotelroomratings.pos.mo"),   ReportCell.Alignment.Right),
        new ReportHeaderCell(3,  7, Loc.Get("adarep.hotelroomratings.neg"),   Loc.Get("adarep.hotelroomratings.neg.mo"),   ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;
      var hotel = sim.hotel;
      var stats = hotel.GenerateAllStats();

      foreach (var category in stats.allcategories.Values) {
        // c1 counts satisfied stays and c2 counts all rated stays, both over today and yesterday.
        // The last column is the unsatisfied count; for example, 10 ratings with 7 satisfied gives
        // 3.
        int c1 = 0, c2 = 0;

        AddRatings(Game.ctx.sim.hotel.data.allratings.rtstoday,     category.def, ref c1, ref c2);
        AddRatings(Game.ctx.sim.hotel.data.allratings.rtsyesterday, category.def, ref c1, ref c2);

        model.AddCells(
          new ReportCell(25, category.def.GetRoomName(), ReportCell.Alignment.Left),
          new ReportCell(10, category.total),
          new ReportCell(10, c2),
          new ReportCell(7,  c1),
          new ReportCell(7,  c2-c1)
        );
      }

      return model;
    }

    /// <summary>
    /// Adds to the running totals passed by ref. Nothing is reset here, so the caller can sum
    /// several days.
    /// </summary>
    private static void AddRatings(List<HotelManager.RoomThoughts> thoughts, Services.Settings.HotelRoomDef def, ref int positive, ref int total) {
      for (int i = 0, count = thoughts.Count; i < count; ++i) {
        var room = thoughts[i];
        if (RoomMatchesDef(room.roomid, def)) {
          bool good = HotelManager.AllRatings.WasPeepSatisfiedWithStay(room.score);
          ++total;
          positive += (good ? 1 : 0);
        }
      }
    }

    private static bool RoomMatchesDef(int roomid, Services.Settings.HotelRoomDef def) {
      var entities = Game.ctx.entityman;
      var room = entities.Find(roomid);
      // A rating whose room no longer exists matches no definition and is left out.
      return room != null && room.config.template == def.roomtemplate;
    }

    internal static ReportDataModel GetHotelGuestFeedback() {
      var xo = new MideTra.Math.Xorshift();
      xo.Init(Game.ctx.scenario.rngseed*123);

      ReportDataModel feedback = new ReportDataModel(
        Loc.Get("adarep.hotelthoughts"),
        ReportDataModel.Options.InitialSortNone,
        new ReportHeaderCell(0, 6,  Loc.Get("adarep.hotelthoughts.count"),   Loc.Get("adarep.hotelthoughts.count.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(1, 2,  string.Empty, string.Empty,                                                          ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 55, Loc.Get("adarep.hotelthoughts.thought"), Loc.Get("adarep.hotelthoughts.thought.mo"), ReportCell.Alignment.Left)
      );

      var sim = Game.ctx.sim;
      var all1 = sim.hotel.data.allratings.rtstoday;
      var all2 = sim.hotel.data.allratings.rtsyesterday;
      // Thoughts from today and yesterday are pooled before counting.
      var all = all1.Concat(all2);

      var everyThought = all.SelectMany((rt) => rt.ths);
      // Identical thoughts are merged. Rows run from most to least frequent.
      var counts = everyThought.GroupBy((th) => th).ToDictionary((th) => th.Key, (th) => th.Count());

      foreach (var entry in counts.OrderByDescending((entry) => entry.Value)) {
        // As in the peep feedback report, the fixed seed keeps text variants stable between opens.
        string thought = Loc.PeepThoughtHotelOrNull(entry.Key, xo);
        int count = entry.Value;

        feedback.AddCells(
          new ReportCell(6,  count),
          new ReportCell(2,  string.Empty, ReportCell.Alignment.Left),
          new ReportCell(55, thought, ReportCell.Alignment.Left)
        );
      }

      return feedback;
    }

    // ---------------------------------------------------------------------------------------------
    /**
     * Location type, name, floor, status, what's going on
     */
    internal static ReportDataModel GetEventRooms() {
      var model = new ReportDataModel(
        Loc.Get("adarep.eventrooms"),
        ReportDataModel.Options.InitialSortDescending,
        new ReportHeaderCell(0,  5, Loc.Get("adarep.eventrooms.floor"),  Loc.Get("adarep.eventrooms.floor.mo"),  ReportCell.Alignment.Right),
        new ReportHeaderCell(1,  2, string.Empty, string.Empty,                                                   ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 30, Loc.Get("adarep.eventrooms.name"),   Loc.Get("adarep.eventrooms.name.mo"),   ReportCell.Alignment.Left),
        new ReportHeaderCell(3, 15, Loc.Get("adarep.eventrooms.status"), Loc.Get("adarep.eventrooms.status.mo"), ReportCell.Alignment.Left),
        new ReportHeaderCell(4, 15, Loc.Get("adarep.eventrooms.usedby"), Loc.Get("adarep.eventrooms.usedby.mo"), ReportCell.Alignment.Left)
      );

      var sim = Game.ctx.sim;

      var allEventSpaces = sim.eventspaces.GetAllEventSpacesUnsafe();

      foreach (int entityId in allEventSpaces) {
        var entity = Game.ctx.entityman.Find(entityId);
        if (entity == null) { continue; }

        var state = entity.components.eventspace.GetCurrentState();
        var rec = sim.eventspaces.FindRecordForEventSpace(entity);

        // A peep id of 0 means no one is attached to the record.
        var byPeepId = rec == null || rec.peepid == 0 ? null : Game.ctx.entityman.Find(rec.peepid);

        string who = byPeepId == null ? string.Empty : byPeepId.data.peep.name;
        // Precedence runs active, then booked, then ready or not ready. "Booked" is shown only
        // when the space is not active.
        string status = state != EventSpaceComponent.State.Active ? (rec == null || !rec.isBooked) ?
                                                                    (state != EventSpaceComponent.State.Ready ? "adarep.eventrooms.status.notready" : "adarep.eventrooms.status.ready") :
                                                                    "adarep.eventrooms.status.booked" :
                                                                    "adarep.eventrooms.status.active";

        model.AddCells(
          new ReportCell(5,   entity.data.placement.gridpos.y),
          new ReportCell(2,   string.Empty,   ReportCell.Alignment.Left),
          new ReportCell(30,  entity.components.unit.GetInstanceOrCategoryName(), ReportCell.Alignment.Left),
          new ReportCell(15,  Loc.Get(status), ReportCell.Alignment.Left),
          new ReportCell(15,  who, ReportCell.Alignment.Left)
        );
      }

      return model;
    }

    internal static ReportDataModel GetEventDetails() {
      var model = new ReportDataModel(
        Loc.Get("adarep.eventdetails"),
        ReportDataModel.Options.InitialSortAscending,
        new ReportHeaderCell(0, 15, Loc.Get("adarep.eventdetails.performer"),       Loc.Get("adarep.eventdetails.performer.mo"),           ReportCell.Alignment.Left),
        new ReportHeaderCell(1, 10, Loc.Get("adarep.eventdetails.tickets"),         Loc.Get("adarep.eventdetails.tickets.mo"),             ReportCell.Alignment.Right),
        new ReportHeaderCell(2, 10, Loc.Get("adarep.eventdetails.ticketcost"),      Loc.Get("adarep.eventdetails.ticketcost.mo"),          ReportCell.Alignment.Right),
        new ReportHeaderCell(3,  4, string.Empty,                                   string.Empty,                                          ReportCell.Alignment.Right),
        new ReportHeaderCell(4, 25, Loc.Get("adarep.eventdetails.spacename"),       Loc.Get("adarep.eventdetails.spacename.mo"),           ReportCell.Alignment.Left),
        new ReportHeaderCell(5,  5, Loc.Get("adarep.eventdetails.spacefloor"),      Loc.Get("adarep.eventdetails.spacefloor.mo"),          ReportCell.Alignment.Right)
      );

      var sim = Game.ctx.sim;

      var allEventSpaces = sim.eventspaces.GetAllEventSpacesUnsafe();

      foreach (int entityId in allEventSpaces) {
        var entity = Game.ctx.entityman.Find(entityId);
        if (entity == null) { continue; }

        var rec = sim.eventspaces.FindRecordForEventSpace(entity);
        var byPeepId = rec == null || rec.peepid == 0 ? null : Game.ctx.entityman.Find(rec.peepid);

        string who = Loc.Get("adarep.eventdetails.performer.empty");
        string tickets = string.Empty;
        string price = string.Empty;

        // A peep is found only when rec is not null, so rec can be read here. Without a performer
        // the row keeps the empty label and blank ticket cells.
        if (byPeepId != null) {
          var range = rec.GetPeepRangeEffective();
          who = byPeepId.data.peep.name;
          // The ticket figure is the effective min-to-max range for the performer, not a sale
          // count.
          tickets = Loc.Get("adarep.eventdetails.tickets.value", "min", range.from, "max", range.to);
          price = Loc.MoneyAda(rec.GetPeepTicketRev());
        }

        model.AddCells(
          new ReportCell(15,  who,     ReportCell.Alignment.Left),
          new ReportCell(10,  tickets, ReportCell.Alignment.Right),
          new ReportCell(10,  price,   ReportCell.Alignment.Right),
          new ReportCell(4,   string.Empty,   ReportCell.Alignment.Left),
          new ReportCell(25,  entity.components.unit.GetInstanceOrCategoryName(), ReportCell.Alignment.Left),
          new ReportCell(5,   entity.data.placement.gridpos.y)
        );
      }

      return model;
    }

  }

}
