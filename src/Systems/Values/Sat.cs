using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using System;
using System.Text;
using System.Collections.Generic;
using Game.Util;
using System.Linq;

namespace Game.Systems.Values
{
	// Game State Modifier Config: a simple container for a fixed float value and its game state modifiers.
	public class GameStateModifierConfig
	{
		public float value;
		public List<IGameStateModifier> mods;

		public GameStateModifierConfig()
		{
		}

		/// <summary>
		/// The modifiers run in list order, each receiving the previous result, so reordering them
		/// can change the total.
		/// </summary>
		public float Evaluate()
		{
			float value = this.value;
			if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				for (int i = 0, j = this.mods.Count; i < j; i++)
				{
					var mod = this.mods[i];
					value = mod.Apply(value);
				}
			}
			return value;
		}
	}

	// Smart value: a simple container with a current value and modifiers that adjust that.
	[Serializable]
	public class SmartValueConfig
	{
		public float value;
		public List<ISmartValueModifier> mods;

		public SmartValueConfig()
		{
		}

		public float Evaluate(Entity e, Action<ISmartValueModifier, float> callback = null)
		{
			float value = this.value;
			// Ignoring modifiers returns the base value and never invokes the callback.
			if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				for (int i = 0, j = this.mods.Count; i < j; i++)
				{
					var mod = this.mods[i];
					float newValue = mod.Apply(value, e);
					if (callback != null)
					{
						// The callback receives each modifier's own change; for example, 10
						// becoming 12.5 reports 2.5.
						callback(mod, newValue - value);
					}
					value = newValue;
				}
			}
			return value;
		}

		public float EvaluateGameStateOnly()
		{
			float value = this.value;
			if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				for (int i = 0, j = this.mods.Count; i < j; i++)
				{
					// Modifiers that need an entity are skipped; only game-state modifiers apply.
					var mod = this.mods[i] as IGameStateModifier;
					if (mod != null)
					{
						value = mod.Apply(value);
					}
				}
			}
			return value;
		}
	}

	// Smart value modifier list.
	public class SmartValueList : List<ISmartValueModifier>
	{
		public SmartValueList()
		{
		}

		// Given the value, and the entity engine reference, returns the modified result.
		public float Apply(float value, Entity e)
		{
			if (!Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				for (int i = 0, j = this.Count; i < j; i++)
				{
					var mod = this[i];
					value = mod.Apply(value, e);
				}
			}
			return value;
		}
	}

	// Smart value location based config. Like smart values, but with modifiers that consider a grid location.
	public class SmartValueLocationBasedConfig
	{
		public float value;
		public List<ILocationBasedModifier> mods;

		public SmartValueLocationBasedConfig()
		{
		}

		// Given the location and the entity template that might reside at that location(not required to exist there, or in the simulation at all),
		// this will return the value + modifiers. Supplying a callback will also return the amount each mod added or subtracted, mainly useful
		// for the UI.
		public float Evaluate(GridPos pos, EntityTemplate template, Action<ILocationBasedModifier, float> callback = null)
		{
			float value = this.value;
			if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				for (int i = 0, j = this.mods.Count; i < j; i++)
				{
					var mod = this.mods[i];
					// The template does not have to be placed, so placement previews can be
					// scored.
					float newValue = mod.Apply(value, pos, template);
					if (callback != null)
					{
						callback(mod, newValue - value);
					}
					value = newValue;
				}
			}
			return value;
		}

		// Same as above, but only executes game state modifiers.
		public float EvaluateGameStateOnly()
		{
			float value = this.value;
			if (this.mods != null && !Game.serv.globals.settings.cheats.ignoremodifiers)
			{
				for (int i = 0, j = this.mods.Count; i < j; i++)
				{
					var mod = this.mods[i] as IGameStateModifier;
					if (mod != null)
					{
						value = mod.Apply(value);
					}
				}
			}
			return value;
		}
	}

	public static class SatisfactionUtil
	{
		/// <summary>
		/// Enum names are lowercased once and cached by their integer value.
		/// </summary>
		private static Dictionary<int, string> _enumcache = new Dictionary<int, string>();
		private static StringBuilder tmp_sb = new StringBuilder();

		private static string EnumToString(SatisfactionReason reason)
		{
			int key = (int)reason;
			string ret;
			if (_enumcache.TryGetValue(key, out ret))
			{
				return ret;
			}
			ret = System.Enum.GetName(typeof(SatisfactionReason), reason).ToLowerInvariant();
			_enumcache[key] = ret;
			return ret;
		}

		public static string GetMoveInExplanationStringKey(IMoveInExplanationProvider mod)
		{
			SatisfactionReason reason = mod.GetReason();
			bool positive = mod.IsPositive();
			// The shared builder is appended to and then reset, so these calls are not reentrant.
			tmp_sb.Append("exp.");
			tmp_sb.Append(EnumToString(reason));
			// For example, a negative reason becomes "exp.<reasonname>.n".
			tmp_sb.Append((!positive) ? ".n" : ".p");
			return tmp_sb.ToStringAndReset();
		}

		public static string GetUIReasonKey(SatisfactionReason reason, bool positive)
		{
			tmp_sb.Append("ui.");
			tmp_sb.Append(EnumToString(reason));
			tmp_sb.Append((!positive) ? ".n" : ".p");
			return tmp_sb.ToStringAndReset();
		}

		public static string GetUIReasonString(SatisfactionReason reason, bool positive)
		{
			return Loc.Get(GetUIReasonKey(reason, positive));
		}
	}

	public class HeatmapModifier : ISmartValueModifier, ILocationBasedModifier, IMoveInExplanationProvider, ISatisfactionModifier
	{
		public float value;
		public float satthreshold;
		public HeatmapType map = HeatmapType.DISABLED; // Must be set via data.

		public HeatmapModifier()
		{
		}

		public float Apply(float baseValue, Entity e)
		{
			var pos = e.components.placement.GetGridPosition();
			return Apply(baseValue, pos, e.config);
		}

		public float Apply(float baseValue, GridPos pos, EntityTemplate template)
		{
			var map = Game.ctx.board.heatmaps.GetHeatmap(this.map);
			if (map == null)
			{
				Logger.Error("Missing heatmap: " + this.map);
				return baseValue;
			}
			float maxBaseHeatmapNumber = map.GetMaxValueUnderEntity(pos, template, 0);
			float multiplyandmodify = maxBaseHeatmapNumber * value;
			// Results strictly inside the band (-satthreshold, satthreshold) are dropped; with
			// threshold 0.5, 0.4 adds nothing and 0.5 adds 0.5.
			if (multiplyandmodify < satthreshold && multiplyandmodify > -satthreshold)
			{
				return baseValue;
			}
			return baseValue + multiplyandmodify;
		}

		public SatisfactionReason GetReason()
		{
			switch (this.map)
			{
				case HeatmapType.trafficHeatmap: return SatisfactionReason.ReasonTrafficMap;
				case HeatmapType.floorHeatmap: return SatisfactionReason.ReasonFloorMap;
				case HeatmapType.elevatorHeatmap: return SatisfactionReason.ReasonElevatorMap;
				case HeatmapType.noiseHeatmap: return SatisfactionReason.ReasonNoiseMap;
				case HeatmapType.smellHeatmap: return SatisfactionReason.ReasonSmellMap;
				case HeatmapType.aestheticsHeatmap: return SatisfactionReason.ReasonAestheticsMap;
				default: Logger.Warning("Missing reason for modifier " + this.map); return SatisfactionReason.ReasonNone;
			}
		}

		public bool IsPositive()
		{
			// A zero value counts as positive.
			return value >= 0;
		}
	}

	// Adds the average happiness of a business's employees, scaled by the multiplier.
	public class EmployeeHappinessModifier : ISmartValueModifier, ISatisfactionModifier
	{
		public bool onlyunhappy;
		public float multiplier = 1f;

		public EmployeeHappinessModifier()
		{
		}

		public float Apply(float baseValue, Entity e)
		{
			if (e.components.workplace == null)
			{
				Logger.Warning("Missing workplace component in " + e.GetUniqueName());
			}
			float avg = 0;
			if (e.data.workplace != null && e.data.workplace.workers != null)
			{
				_tmp.Clear();
				var workerslist = e.data.workplace.workers;
				for (int i = 0, j = workerslist.Count; i < j; i++)
				{
					WorkerInstance w = workerslist[i];
					var peep = Game.ctx.entityman.Find(w.id);
					// Only workers whose peep still names this entity as workplace are counted, so
					// stale entries are skipped.
					if (peep != null && peep.initialized && peep.data.peep != null && peep.data.peep.workid == e.id)
					{ // If Worker Instance Peep ID workplace ID matches this ID, add this Worker Peep's happiness data into a list we can average and use.
						_tmp.Add(peep.data.peep.happiness.current);
					}
				}
				float? amount = _tmp.Count == 0 ? (float?)null : _tmp.Average();
				// With no counted workers, the average is 0 and only the base value remains.
				avg = !amount.HasValue ? 0 : amount.Value;
			}
			// In onlyunhappy mode, an average at or above the ok level contributes nothing.
			if (this.onlyunhappy && avg >= PeepConstants.HappinessOk)
			{
				avg = 0;
			}
			return baseValue + (avg * multiplier);
		}

		public SatisfactionReason GetReason()
		{
			return SatisfactionReason.ReasonWorkers;
		}

		static List<float> _tmp = new List<float>(20);
	}

	// Like above, but for residents.
	public class ResidentHappinessModifier : ISmartValueModifier, ISatisfactionModifier
	{
		public bool onlyunhappy;
		public float multiplier = 1f;

		public ResidentHappinessModifier()
		{
		}

		public float Apply(float baseValue, Entity e)
		{
			if (e.components.residence == null)
			{
				Logger.Warning("Missing residence component in " + e.GetUniqueName());
			}
			float avg = 0;
			if (e.data.residence != null && e.data.residence.residents != null && e.data.residence.residents.peeps != null)
			{
				_tmp.Clear();
				var residentslist = e.data.residence.residents.peeps;
				for (int i = 0, j = residentslist.Count; i < j; i++)
				{
					int pid = residentslist[i].id;
					// An id of 0 is skipped before any lookup.
					if (pid != 0)
					{
					    var peep = Game.ctx.entityman.Find(pid);
					    if (peep != null && peep.initialized && peep.data.peep != null && peep.data.peep.homeid == e.id)
					    { // If the resident's home matches this ID, add this resident's happiness data into a list we can average and use.
						    _tmp.Add(peep.data.peep.happiness.current);
					    }
					}
				}
				float? amount = _tmp.Count == 0 ? (float?)null : _tmp.Average();
				avg = !amount.HasValue ? 0 : amount.Value;
			}
			if (this.onlyunhappy && avg >= PeepConstants.HappinessOk)
			{
				avg = 0;
			}
			return baseValue + (avg * multiplier);
		}

		public SatisfactionReason GetReason()
		{
			return SatisfactionReason.ReasonResidents;
		}

		static List<float> _tmp = new List<float>(20);
	}

	// Percentage by which the rent paid is over or under the fair market rate; ignored below the threshold.
	public class RentDealModifier : ISmartValueModifier, ISatisfactionModifier
	{
		public float threshold = 0.1f; // 10%.
		public float multiplier = 1f;

		public RentDealModifier()
		{
		}

		public float Apply(float baseValue, Entity e)
		{
			Money paid = e.components.unit.GetRentContractualActuallyPaid();
			Money fmr = e.components.unit.GetRentFairMarketRate();
			// A zero fair rate gives no difference. Paying 90 against 100 gives -0.1, which is
			// clamped to [-1, 1].
			float percentdiff = fmr == 0 ? 0 : ((float)paid / (float)fmr) - 1;
			percentdiff = MathUtil.Clamp(percentdiff, -1, 1);
			// Paying below the fair rate raises satisfaction: at threshold 0.1, -0.1 adds +0.1
			// times the multiplier, while -0.05 adds nothing.
			float output = Math.Abs(percentdiff) >= threshold ? (percentdiff * -1) * multiplier : 0;
			return baseValue + output;
		}

		public SatisfactionReason GetReason()
		{
			return SatisfactionReason.ReasonRent;
		}
	}
}
