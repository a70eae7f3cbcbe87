using System.Collections.Generic;
using Game.Session.Entities;
using System;
using Game.Session.Entities.Config;
using Game.Util;
using System.Linq;

namespace Game.Session.Sim {

/// <summary>
/// Per-dock-type totals. totalClaimed never exceeds totalBays, and totalFailed counts the consumers
/// left over after all bays are used.
/// </summary>
public class LoadingDockAllocation {
	public int totalBays;
	public int totalClaimed;
	public int totalFailed;  // not enough supply for all consumers
	public HashSet<int> consumerFloors = new HashSet<int>(); // the floors where we have consumers

	public bool areBaysAvailable { get { return totalClaimed < totalBays; } }

	public void Reset() {
		totalBays = totalClaimed = totalFailed = 0;
		consumerFloors.Clear();
	}
}


public class DockTracker {

	bool _dirty;

	Dictionary<DockConfig.Type, LoadingDockAllocation> _docks;
	List<Entity> tmp_dockproviders = new List<Entity>(16);
	List<Entity> tmp_dockconsumers = new List<Entity>(128);

	public DockTracker() {}

	public void Initialize() {
		_docks = new Dictionary<DockConfig.Type, LoadingDockAllocation>(new DockTypeEqualityComparer());

		foreach (var v in Enum.GetValues(typeof(DockConfig.Type))) {
			_docks.Add((DockConfig.Type)v, new LoadingDockAllocation());
		}

		_dirty = true;
	}

	public void Release() {
		_dirty = false;
		foreach (var v in _docks.Values) {
			v.Reset();
		}
		_docks.Clear();
	}

	public void MarkDirty() {
		_dirty = true;
	}

	/// <summary>
	/// All dock types are recomputed together, and only after MarkDirty. Initialize starts the
	/// tracker dirty so the first Update fills it.
	/// </summary>
	public void Update() {
		if (_dirty) {
			_dirty = false;
			foreach (var v in _docks.Keys) {
				RefreshLoadingDocks(v);
			}
		}
	}

	public bool AreBaysAvailable(DockConfig.Type type) {
		var la = _docks.FindOrNull(type);
		return la != null && la.areBaysAvailable;
	}

	public bool IsConsumerPresent(DockConfig.Type type, int floor) {
		var la = _docks.FindOrNull(type);
		return la != null && la.consumerFloors.Contains(floor);
	}

	private void RefreshLoadingDocks(DockConfig.Type type) {
		var ident = Game.ctx.entityman.GetCachedDockEntitiesUnsafe();
		var providers = tmp_dockproviders;
		// The shared temp lists must be empty on entry. They are cleared at the end of
		// RefreshLoadingDocks so the next type starts fresh.
		providers.AddRange(ident.Where(e => e.config.dock.type == type).Where(DockConfig.IsProvider));

		var consumers = tmp_dockconsumers;
		consumers.AddRange(ident.Where(e => e.config.dock.type == type).Where(DockConfig.IsConsumer));

		// bottom/back to top/front
		providers.ReverseInPlace();

		RefreshLoadingDocksHelper(type, providers, consumers);

		consumers.Clear();
		providers.Clear();
	}

	private void RefreshLoadingDocksHelper(DockConfig.Type type, List<Entity> providers, List<Entity> consumers) {
		var la = _docks.FindOrNull(type);
		if (la == null) {
			return;
		}

		la.Reset();

		// Consumers are given out greedily from the end of the list. A provider with amount n
		// serves at most n of them, and whatever remains after the last provider is marked failed.
		while (providers.Count > 0) {
			var provider = providers.RemoveLast();
			int n = provider.config.dock.amount; // visual size
			int c = 0; // claimed size

			la.totalBays += n;

			while (consumers.Count > 0 && c < n) {
				var consumer = consumers.RemoveLast();
				la.totalClaimed++;
				c++;
				consumer.components.dock.OnConsumerUpdate(successful: true);
				// Consumer floors are recorded whether or not the claim succeeded, so
				// IsConsumerPresent also reports unserved consumers.
				la.consumerFloors.Add(consumer.data.placement.gridpos.y);
			}

			provider.components.dock.OnProviderUpdate(c);
		}

		while (consumers.Count > 0) {
			var consumer = consumers.RemoveLast();
			la.totalFailed++;
			consumer.components.dock.OnConsumerUpdate(successful: false);
			la.consumerFloors.Add(consumer.data.placement.gridpos.y);
		}
	}

}


}
