using System.Collections.Generic;
using Game.Components;

namespace Game.Session.Entities.Components {
	/// <summary>
	/// Typed slots for each component an entity may carry, so callers reach one without searching.
	/// Slots for components the entity lacks are left unset; all holds every attached component.
	/// </summary>
	public class EntityComponents {
		public IdentityComponent ident;
		public UnitComponent unit;
		public OfficeComponent office;
		public PlacementComponent placement;
		public SelectionComponent selection;
		public SpriteComponent sprite;
		public PathComponent path;
		public NavigationComponent navigation;
		public HeatmapComponent heatmap;
		public ScriptComponent script;
		public PeepComponent peep;
		public WorkplaceComponent workplace;
		public ServiceComponent service;
		public FloorComponent floor;
		public VfxComponent vfx;
		public TrashComponent trash;
		public ResidenceComponent residence;
		public NotifComponent notif;
		public ClosetComponent closet;
		public EmptySpaceComponent emptyspace;
		public SpawnerComponent spawner;
		public PrestigeComponent prestige;
		public SfxComponent sfx;
		public CollectorComponent collector;
		public DockComponent dock;
		public TokenGrantComponent tokens;
		public ReservationsComponent reservations;
		public VendingComponent vending;
		public HotelRoomComponent hotelroom;
		public LayoutSwitcherComponent layoutswitcher;
		public EventSpaceComponent eventspace;
		public MarqueeComponent marquee;

		public List<BaseComponent> all = new List<BaseComponent>();
	}
}
