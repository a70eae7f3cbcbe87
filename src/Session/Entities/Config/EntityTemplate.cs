using Game.Entities.Config;
using MideTra.Serializer;
using Game.Session.Sim;
using UnityEngine;

namespace Game.Session.Entities.Config
{
    /// <summary>
    /// One optional config section per component; each member is null when the template lacks that
    /// section.
    /// </summary>
    public class EntityTemplate
    {
        public IdentityConfig       ident;
        public UnitConfig           unit;                   
        public OfficeConfig         office;                 
        public PlacementConfig      placement;              
        public SelectionConfig      selection;              
        public SpriteConfig         sprite;                 
        public PathConfig           path;                   
        public NavigationConfig     navigation;             
        public HeatmapConfig        heatmap;                
        public ScriptConfig         script;                 
        public PeepConfig           peep;                   
        public WorkplaceConfig      workplace;              
        public ServiceConfig        service;                
        public FloorConfig          floor;                  
        public VfxConfig            vfx;                    
        public TrashConfig          trash;                  
        public ResidenceConfig      residence;              
        public NotifConfig          notif;                  
        public ClosetConfig         closet;                 
        public EmptySpaceConfig     emptyspace;             
        public SpawnerConfig        spawner;                
        public PrestigeConfig       prestige;               
        public SfxConfig            sfx;                    
        public CollectorConfig      collector;              
        public DockConfig           dock;
        public TokenGrantConfig     tokens;
        public ReservationsConfig   reservations;
        public VendingConfig        vending;
        public HotelRoomConfig      hotelroom;
        public LayoutSwitcherConfig layoutswitcher;
        public EventSpaceConfig     eventspace;
        public MarqueeConfig        marquee;

        public string template { get { return ident.template; } }

        /// <summary>
        /// True when at least one member of type T is present on this template.
        /// </summary>
        public bool HasConfig<T>() where T : BaseConfig
        {
            var list = TypeUtils.GetMemberInstances<T>(this);
            return list != null && list.Count > 0;
        }

        /// <summary>
        /// Every BaseConfig member is a ScriptableObject, so it has to be made by CreateInstance
        /// rather than new; one factory is registered per member type.
        /// </summary>
        public static void RegisterFactories(Serializer serializer)
        {
            var members = TypeUtils.GetMembersByType<BaseConfig>(typeof(EntityTemplate));
            foreach (var member in members)
            {
                var memberType = TypeUtils.GetMemberType(member);
                // The lambda captures the loop variable; this is safe only because C# 5 and later
                // give foreach a fresh variable on each pass.
                serializer.RegisterFactory(memberType, () => ScriptableObject.CreateInstance(memberType));
            }
        }

        /// <summary>
        /// Lets serialized data name types from these namespaces without qualifying them.
        /// </summary>
        public static void RegisterImplicitNamespaces(Serializer serializer)
        {
            string[] namespaces =
            {
                "Game.Systems.Requirements",
                "Game.Systems.Values",
                "Game.Systems.Grants",
                "Game.Session.Quests",
                "Game.AI.Actions",
                "Game.Services.Settings",
            };
            foreach (string ns in namespaces)
            {
                serializer.AddImplicitNamespace(ns, true);
            }
        }

        public override string ToString()
        {
            return "[Template " + ident.template + "]";
        }
    }
}
