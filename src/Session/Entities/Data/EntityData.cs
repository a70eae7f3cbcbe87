namespace Game.Session.Entities.Data {
	/// <summary>
	/// Each part is null on entities that lack the matching component.
	/// </summary>
	public class EntityData {
		public IdentityData ident;
		public UnitData unit;
		public PlacementData placement;
		public PathData path;
		public PeepData peep;
		public WorkplaceData workplace;
		public ServiceData service;
		public ResidenceData residence;
		public CivicData civic;
		public FloorData floor;
		public CollectorData collector;
		public SpawnerData spawner;
		public VendingData vending;
		public LayoutSwitcherData layoutswitcher;
		public MarqueeData marquee;
	}
}
