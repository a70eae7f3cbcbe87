using System.Linq;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services;
using Game.Services.Platform;
using Game.Util;
using UnityEngine;

namespace Game.Systems.Requirements {


	public struct RequirementExplanation {
		public string text;
		public bool visible;

		public RequirementExplanation(string text, bool visible=true) {
			this.text = text;
			this.visible = visible;
		}

		/// <summary>
		/// Lets Explain implementations return a plain string as a visible explanation.
		/// </summary>
		public static implicit operator RequirementExplanation(string s) {
			return new RequirementExplanation(s, true);
		}
	}

	/// <summary>
	/// Placement and unit checks ignore template, cell and position and pass a null caller, so
	/// subclasses see caller == null in those paths.
	/// </summary>
	public abstract class BaseGameStateRequirement : IPlacementRequirement, IUnitRequirement, IGameStateRequirement {

		/// <summary>
		/// Satisfaction offset returned on failure, reported through SatisfactionOffsetOnFailure.
		/// </summary>
		public float sathit;

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
			return IsSatisfied(null);
		}

		public bool CanAddUnit(EntityTemplate template) {
			return IsSatisfied(null);
		}

		public float SatisfactionOffsetOnFailure() {
			return sathit;
		}

		public abstract bool IsSatisfied(Entity caller);

		public abstract RequirementExplanation Explain();
	}

	public class PeepCountRequirement : BaseGameStateRequirement {
		public PeepType type;
		public bool total;
		public int count;

		public PeepCountRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			int cnt = !total ? Game.ctx.board.peeppos.GetCountByType(type) : Game.ctx.board.peeppos.GetCountTotal();
			return cnt >= count;
		}

		public override RequirementExplanation Explain() {
			if (!total) {
				return Loc.Get("reqs.peepcount.bytype", "total", count.ToString(), "type", Loc.Peep(type, count));
			} else {
				return Loc.Get("reqs.peepcount.total", "total", count.ToString());
			}
		}
	}

	public class PrestigeRequirement : BaseGameStateRequirement {
		public float value;

		public PrestigeRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			// With a caller, current prestige is used; without one, the watermark is used, so
			// placement checks pass once that level was reached even if prestige later fell.
			float pres = caller != null ? Game.ctx.sim.prestige.GetPrestigeCurrent() : Game.ctx.sim.prestige.GetPrestigeWatermark();
			return pres >= value;
		}

		public override RequirementExplanation Explain() {
			return Loc.Get("reqs.prestige", "value", value.ToString());
		}
	}

	public class TokenRequirement : BaseGameStateRequirement {
		public TokenType type;
		public int value;

		public TokenRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			int tok = Game.ctx.sim.player.GetTokens(type);
			return tok >= value;
		}

		public override RequirementExplanation Explain() {
			return Loc.Get("reqs.tokens", "tokenstring", TokenUtil.GetTokenNumLoc(type, value));
		}
	}

	public class CashRequirement : BaseGameStateRequirement {
		public int value;

		public CashRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			// Cash is truncated toward zero before the comparison, so 99.9 does not meet a value
			// of 100.
			int lbs = (int)Game.ctx.sim.player.cash;
			return lbs >= value;
		}

		public override RequirementExplanation Explain() {
			return Loc.Get("reqs.cash", "amount", Loc.Money((Money)value));
		}
	}

	public class FloorCountRequirement : BaseGameStateRequirement {
		public int atleast;

		public FloorCountRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			// A non-negative value requires the building to reach that floor upward; a negative
			// value requires reaching that depth. For example, -2 needs minFloor <= -2 and is
			// explained as 2 floors below.
			if (atleast >= 0) {
				return Game.ctx.board.space.stats.maxFloor >= atleast;
			} else {
				return Game.ctx.board.space.stats.minFloor <= atleast;
			}
		}

		public override RequirementExplanation Explain() {
			if (atleast < 0) {
				return Loc.Get("reqs.floorcount.below", "total", (-atleast).ToString());
			} else {
				return Loc.Get("reqs.floorcount.above", "floors", atleast.ToString());
			}
		}

	}

	public class FloorTilesRequirement : BaseGameStateRequirement {
		public int atleast;

		public FloorTilesRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			return Game.ctx.board.space.stats.floorTiles >= atleast;
		}

		public override RequirementExplanation Explain() {
			return Loc.Get("reqs.floortiles", "area", Loc.Area(atleast));
		}


	}

	public class ConsultantUpgradeRequirement : BaseGameStateRequirement {
		public string id;

		public ConsultantUpgradeRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			return Game.ctx.sim.consultants.IsUpgradeActive(id);
		}

		public override RequirementExplanation Explain() {
			// The upgrade id must resolve, since the result is dereferenced without a null check.
			var upgrade = Game.ctx.sim.consultants.FindUpgradeById(id);
			string name = Loc.Get(upgrade.locname);
			return Loc.Get("reqs.consultant", "name", name);
		}

	}

	public class GoldenAgeActiveRequirement : BaseGameStateRequirement {
		public string id;

		public GoldenAgeActiveRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			// A null id matches when no age is active.
			return id == Game.ctx.sim.goldenage.GetActiveAgeIdOrNull();
		}

		public override RequirementExplanation Explain() {
			var option = Game.serv.globals.settings.currencies.buzz.FindOptionById(id);
			string name = option == null ? "?" : Loc.Get(option.locname);
			return Loc.Get("reqs.goldenageactive", "name", name);
		}

	}

	public class ScoreRequirement : BaseGameStateRequirement {
		public string name;
		public float minscore;

		public ScoreRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			float score = Game.ctx.sim.biz.score.GetScore(name);
			return score >= minscore;
		}

		public override RequirementExplanation Explain() {
			bool sat = IsSatisfied(null);
			var def = Game.serv.globals.settings.economy.FindRatingOrNull(name);
			if (def != null) {
				// The explanation is visible only while the score is still unmet.
				return new RequirementExplanation(Loc.Get(def.reqkey),!sat);
			} else {
				Logger.Error("Unknown name in score-requirement: " + name);
				return "?";
			}
		}
	}

	public class PackRequirement : BaseGameStateRequirement {
		public PackID id;

		public PackRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			// PackID.None never counts as installed.
			return id != PackID.None && Game.serv.platform.handler.IsPackInstalled(id);
		}

		public override RequirementExplanation Explain() {
			return new RequirementExplanation(string.Empty, visible:false);
		}

	}

	public class EventSpaceRelocationRequirement : BaseGameStateRequirement {
		public EventSpaceRelocationRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			// Only a caller with an event-space component in the Ready state can pass, so
			// placement and unit checks, which pass null, always fail here.
			if (caller == null || caller.components.eventspace == null || caller.components.eventspace.GetCurrentState() != EventSpaceComponent.State.Ready) {
				return false;
			}
			var performer = Game.ctx.sim.eventspaces.FindRecordForEventSpace(caller);
			// Passes only when no record exists for this event space.
			return performer == null;
		}

		public override RequirementExplanation Explain() {
			return Loc.Get("ui.hotelrooms.relocevents");
		}
	}
	public abstract class AbstractEntityCountRequirement : BaseGameStateRequirement {

		public string template;
		public string lockey;
		public bool onlyenabled;
		public TagList tags = new TagList();
		protected AbstractEntityCountRequirement() { }

		/// <summary>
		/// Template and tag counts are summed, so an entity that matches the template and one or
		/// more tags is counted more than once.
		/// </summary>
		protected int CountCurrent() {
			int count = 0;
			if (template != null) {
				var entities = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
				if (entities != null) {
					count += !onlyenabled ? entities.Count : entities.Where(e => e.enabled).Count();
				}
			}
			for (int i = 0; i < tags.Count; i++) {
				var entities = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tags[i]);
				if (entities != null) {
					count += !onlyenabled ? entities.Count : entities.Where(e => e.enabled).Count();
				}
			}
			return count;
		}

		protected string FigureOutName() {
			string name;
			// When tags are set, the name comes from lockey even if a template is also given.
			if (tags.Count > 0) {
				name = Loc.Get(lockey);
			} else if (template != null) {
				var t = Game.ctx.entityman.FindTemplate(template);
				name = t.unit.GetLocalizedCategoryOrName();
			} else {
				Logger.Warning("This should be unreachable");
				name = "???";
			}
			return name;
		}

	}

	public class EntityCountRequirement : AbstractEntityCountRequirement {
		public int count;
		public Type type;

		public EntityCountRequirement() { }

		public enum Type {
			Exactly,
			LessThan,
			AtLeast,
		}

		public override bool IsSatisfied(Entity caller) {
			int num = CountCurrent();
			switch (type) {
			case Type.Exactly:
				return num == count;
			case Type.LessThan:
				return num < count;
			case Type.AtLeast:
				return num >= count;
			default:
				Logger.Error("Unknown comparison type: " + type);
				return false;
			}
		}

		public override RequirementExplanation Explain() {
			string name = FigureOutName();
			switch (type) {
			case Type.AtLeast:
				return Loc.GetPluralized("reqs.count.atleast", count, "name", name, "num", count);
			case Type.LessThan:
				return Loc.GetPluralized("reqs.count.lessthan", count, "name", name, "num", count);
			case Type.Exactly:
				return Loc.GetPluralized("reqs.count.exactly", count, "name", name);
			default:
				Logger.Error("Unknown type: " + type);
				return string.Empty;
			}
		}
	}

	public class EntityCountPerPrestigeLevelRequirement : AbstractEntityCountRequirement {
		public int prestigestart;
		public int prestigestep = 1;
		public int countperstep = 1;

		public EntityCountPerPrestigeLevelRequirement() { }

		struct PrestigeAllowance {
			public int maxCount;
			public int currentPrestige;
			public int nextPrestige;
		}

		PrestigeAllowance FindAllowance() {
			float curpres = Game.ctx.sim.prestige.GetPrestigeCurrent();
			if (curpres < prestigestart) {
				return new PrestigeAllowance {
					maxCount = 0,
					currentPrestige = 0,
					nextPrestige = prestigestart,
				};
			} else {
				// Allowance grows by countperstep for each prestigestep past prestigestart. For
				// example, with start 10, step 5, per-step 2 and prestige 17: step = 1 +
				// floor(7/5) = 2, max 4, next threshold 20. A prestigestep of 0 gives a division
				// by zero here.
				int step = 1 + (int)System.Math.Floor((curpres - prestigestart) / prestigestep);
				return new PrestigeAllowance {
					maxCount = step * countperstep,
					currentPrestige = prestigestart + (step - 1) * prestigestep,
					nextPrestige = prestigestart + step * prestigestep,
				};
			}
		}

		public override bool IsSatisfied(Entity caller) {
			var allowance = FindAllowance();
			int num = CountCurrent();
			// Strictly less than, so the check answers whether one more entity still fits under
			// the current allowance.
			return num < allowance.maxCount;
		}

		public override RequirementExplanation Explain() {
			string name = FigureOutName();
			var allowance = FindAllowance();
			return Loc.GetPluralized("reqs.prescount.lessthan", allowance.maxCount, "name", name, "num", allowance.maxCount, "pres", allowance.nextPrestige);
		}

	}

	public class DockBayRequirement : BaseGameStateRequirement {
		public DockConfig.Type type;

		public DockBayRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			bool hascaller = caller != null;
			bool hasdock = caller != null && caller.config.dock != null;
			// Without a caller that has a dock config, the check falls back to whether any bay of
			// this type is free.
			if (!hascaller || !hasdock)
				return Game.ctx.sim.biz.docks.AreBaysAvailable(this.type);
			var dock = caller.components.dock;
			// Only consuming docks need an assigned bay; other dock actions always pass.
			return dock.config.action != DockConfig.Action.Consumes || dock.consumerHasBayAssigned;
		}

		public override RequirementExplanation Explain() {
			switch (type) {
				case DockConfig.Type.Storage:
					return Loc.Get("reqs.dock.storage");
				case DockConfig.Type.Custodian:
					return Loc.Get("reqs.dock.custodian");
				case DockConfig.Type.Antennae:
					return Loc.Get("reqs.dock.antennae");
				case DockConfig.Type.Satellites:
					return Loc.Get("reqs.dock.satellites");
				case DockConfig.Type.Parking:
					return Loc.Get("reqs.dock.parking");
			}
			// Types not listed fall back to the custodian text.
			return Loc.Get("reqs.dock.custodian");
		}
	}

	public class PlazaUpgradeRequirement : BaseGameStateRequirement {

		public PlazaUpgradeRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			int curtiles = Game.ctx.board.space.plazaCurrentTiles;
			int uptiles = Game.ctx.board.space.plazaUpgradeTiles;
			return curtiles >= uptiles;
		}

		public override RequirementExplanation Explain() {
			int uptiles = Game.ctx.board.space.plazaUpgradeTiles;
			return Loc.Get("reqs.plaza", "area", Loc.Area(uptiles));
		}

	}

	public class GoldenAges : BaseGameStateRequirement {
		public string id;
		public int mincount = 1;

		public GoldenAges() { }

		public override bool IsSatisfied(Entity caller) {
			int count = Game.ctx.sim.goldenage.GetTotalActivations(id);
			return count >= mincount;
		}

		public override RequirementExplanation Explain() {
			var option = Game.serv.globals.settings.currencies.buzz.FindOptionById(id);
			if (option == null) {
				Logger.Error("Unknown golden age id: " + id);
				return string.Empty;
			}
			return Loc.GetPluralized("reqs.goldenage", mincount, "num", mincount, "name", Loc.Get(option.locname));
		}
	}

	public class QuestCompleteRequirement : BaseGameStateRequirement {
		public string id;

		public QuestCompleteRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			return Game.ctx.quest.IsQuestCompleted(id);
		}

		public override RequirementExplanation Explain() {
			var def = Game.ctx.quest.settings.FindItem(id);
			return Loc.Get("reqs.questcompleted", "name", def == null ? "?" : Loc.Get(def.locname));
		}
	}

	public class TutorialDoneRequirement : BaseGameStateRequirement {
		public System.Collections.Generic.List<string> except;

		public TutorialDoneRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			var tut = Game.serv.tutorial;
			// No tutorial running means satisfied; otherwise it passes only if one of the excepted
			// tutorials is running.
			if (!tut.IsAnyRunning) {
				return true;
			}
			if (except != null) {
				for (int i = 0, count = except.Count; i < count; i++) {
					if (Game.serv.tutorial.IsRunning(except[i])) {
						return true;
					}
				}
			}
			return false;
		}

		public override RequirementExplanation Explain() {
			bool running = Game.serv.tutorial.IsAnyRunning;
			// The explanation is visible only while some tutorial is running.
			return new RequirementExplanation(Loc.Get("reqs.tutorialdone"), running);
		}
	}

	public class PlacableModsInstalledRequirement : BaseGameStateRequirement {
		public PlacableModsInstalledRequirement() { }

		public override bool IsSatisfied(Entity caller) {
			return ModsService.AreAnyDecoModsLoaded();
		}

		public override RequirementExplanation Explain() {
			return new RequirementExplanation(string.Empty, visible:false);
		}
	}

	public class ScenarioRequirement : BaseGameStateRequirement {
		public ResultType result;
		public TagList tags;

		public ScenarioRequirement() { }

		public enum ResultType {
			Fail,
			Pass,
		}

		public override bool IsSatisfied(Entity caller) {
			bool matches = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
			// Pass requires the current scenario to match the tags; Fail requires it not to match.
			return result != ResultType.Pass ? !matches : matches;
		}

		public override RequirementExplanation Explain() {
			return new RequirementExplanation(Loc.Get("reqs.notinscenario"), !IsSatisfied(null));
		}
	}

	/// <summary>
	/// This one is kind of like a switch within requirements-land; if the first things (scenario)
	///  requirements are not satisfied, then it will default to "otherwise"; otherwise it will use
	///  the requirements specified in req. You can also put this inside req to nest context evaluations
	///  (but think about whether you actually want to do that or not).
	/// </summary>
	public class ScenarioMetaRequirement : BaseGameStateRequirement {
		public ResultType otherwise;
		public TagList tags;
		public GameStateRequirements reqs = new GameStateRequirements();

		public ScenarioMetaRequirement() { }

		public enum ResultType {
			Fail,
			Pass,
		}

		public override bool IsSatisfied(Entity caller) {
			bool matches = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
			if (matches) {
				// Nested requirements are evaluated with no caller, so caller-dependent checks
				// inside see null.
				return reqs.AllSatisfied();
			} else {
				return otherwise == ResultType.Pass;
			}
		}

		public override RequirementExplanation Explain() {
			bool sat = IsSatisfied(null);
			// The explanation shows only the first unmet nested requirement; if none is unmet, the
			// failure came from the non-matching scenario.
			if (sat) {
				return new RequirementExplanation("?", visible:false);
			}
			for (int i = 0, count = reqs.Count; i < count; i++) {
				var req = reqs[i];
				if (!req.IsSatisfied(null)) {
					return req.Explain();
				}
			}
			return new RequirementExplanation(Loc.Get("reqs.notinscenario"),visible:true);
		}
	}

	public class MedalsAchievedRequirement : BaseGameStateRequirement {
		public string scenarioid;

		public MedalsAchievedRequirement() {}

		public override bool IsSatisfied(Entity caller) {
			var def = Game.serv.scenarios.GetScenarioDefinition(scenarioid);
			return WasAnyMedalAchieved(def);
		}

		public override RequirementExplanation Explain() {
			var def = Game.serv.scenarios.GetScenarioDefinition(scenarioid);
			string scenarioname = def == null ? "?" : Loc.Get(def.locname);
			return new RequirementExplanation(Loc.Get("reqs.needmedals", "name", scenarioname), true);
		}
		
		/// <summary>
		/// A missing definition counts as no medals achieved.
		/// </summary>
		bool WasAnyMedalAchieved(ScenarioDefinition def) {
			if (def != null) {
				var medals = def.medals;
				for (int i = 0, count = medals.Count; i < count; i++) {
					var medal = medals[i];
					if (Game.serv.scenarios.GetGlobalMedalAchieved(medal)) {
						return true;
					}
				}
			}
			return false;
		}
	}


	/*****************************************************************
			PLACEMENT REQUIREMENTS
	*****************************************************************/

	/// <summary>
	/// This one is kind of like a switch within requirements-land; if the first things (scenario)
	///  requirements are not satisfied, then it will default to "otherwise"; otherwise it will use
	///  the requirements specified in req. You can also put this inside req to nest context evaluations
	///  (but think about whether you actually want to do that or not).
	/// </summary>
	public class ScenarioMetaPlacementRequirement : IPlacementRequirement {
		public ResultType otherwise;
		public TagList tags;
		public PlacementRequirements reqs = new PlacementRequirements();

		public ScenarioMetaPlacementRequirement() { }

		public enum ResultType {
			Fail,
			Pass,
		}
		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
			bool matches = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
			if (matches) {
				return reqs.CanPlace(template, cell, root);
			} else {
				return otherwise == ResultType.Pass;
			}
		}

		public RequirementExplanation Explain() {
			bool matches = Game.serv.scenarios.DoesCurrentScenarioMatchTags(tags);
			if (!matches) {
				// Outside a matching scenario, the text is visible only when the fallback is Fail.
				return new RequirementExplanation(Loc.Get("reqs.notinscenario"), otherwise != ResultType.Pass);
			}
			if (reqs.Count >= 1) {
				// Reports the first nested requirement whether or not it is the one that failed.
				return reqs[0].Explain();
			}
			return new RequirementExplanation(string.Empty, false);
		}
		
	}
}
