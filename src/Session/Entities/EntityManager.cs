/*
 * Builds the entity templates from the built-in resource file and the enabled mods' entity
 * entries, merging each child with its named parent, and then makes, tracks, destroys, saves and
 * loads entities made from them. The link between a template's config sections, the entity's
 * components and its data parts comes from SLOTS, which pairs fields of the same name by
 * reflection. Initialize must run first, because FindTemplate, creation and Load all read the
 * template table it fills. Register and Unregister keep the id table and the cached lookups in
 * step as entities are created and destroyed. Save and Load round-trip the id counter, so ids are
 * not handed out twice across a reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Services;
using Game.Session.Assets;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using MideTra.Util;
using UnityEngine;

namespace Game.Session.Entities
{
    /// <summary>
    /// Loads the entity templates (the built-in file plus every enabled mod's entities) and makes
    /// entities from them: one GameObject per entity, one component and one data part per config
    /// section of the template. Entities with an id above 0 are registered, found by id, template,
    /// tag and kind, and saved; id 0 makes an unregistered entity, such as a backdrop piece.
    /// </summary>
    public class EntityManager : BaseManager, ISaveLoadProvider
    {
        public const string TEMPLATES_PATH = "Settings/EntityTemplates";
        /// <summary>
        /// Passing this to CreateByName or CreateByTemplate takes _nextid and then increments it,
        /// so with _nextid at 5 the entity gets 5 and the counter becomes 6. Any other value is
        /// used as given, and only values above 0 register the entity.
        /// </summary>
        public const int NEW_ID = -1;

        /// <summary>
        /// Keyed by ident.template; a later entry of the same name replaces an earlier one.
        /// </summary>
        private Dictionary<string, EntityTemplate> _templates;
        /// <summary>
        /// Filled once at the end of LoadTemplates and not changed afterwards.
        /// </summary>
        private Dictionary<string, HashSet<EntityTemplate>> _templatesByTag;
        /// <summary>
        /// Filled lazily by GetCachedTemplatesByPrefix, one list per prefix asked for.
        /// </summary>
        private Dictionary<string, List<EntityTemplate>> _templatesByPrefix;

        /// <summary>
        /// Kept above every registered id by Create, and at least at the saved value by Load.
        /// </summary>
        private int _nextid;
        private Dictionary<int, Entity> _entities;
        private Dictionary<int, Entity> _units;
        private EntityWithConfigCache<PeepConfig> _peeps;
        private EntityWithConfigCache<DockConfig> _docks;
        private List<Entity> _heatmaps;
        /// <summary>
        /// Sets stay in place when emptied, unlike _unitsByTag, so a template whose entities are
        /// all gone maps to an empty set rather than to null.
        /// </summary>
        private Dictionary<string, HashSet<Entity>> _byTemplate;
        private Dictionary<string, HashSet<Entity>> _unitsByTag;

        public EntityManager()
        {
        }

        public override List<Type> GetManagerDependencies()
        {
            return new List<Type> { typeof(GameClock), typeof(MaterialManager), typeof(LayoutManager) };
        }

        public override void Initialize(SessionContext ctx)
        {
            base.Initialize(ctx);
            // Starts at 1 because id 0 and below never register.
            _nextid = 1;
            _entities = new Dictionary<int, Entity>();
            _units = new Dictionary<int, Entity>();
            _peeps = new EntityWithConfigCache<PeepConfig>();
            _docks = new EntityWithConfigCache<DockConfig>();
            _heatmaps = new List<Entity>();
            _byTemplate = new Dictionary<string, HashSet<Entity>>();
            _unitsByTag = new Dictionary<string, HashSet<Entity>>();
            LoadTemplates();
        }

        /// <summary>
        /// Whatever is still alive is destroyed as on shutdown.
        /// </summary>
        public override void Release()
        {
            // The values are copied first because DestroyEntity unregisters and removes from
            // _entities, and changing a dictionary while enumerating it throws.
            foreach (var e in _entities.Values.ToList())
            {
                DestroyEntity(e, true);
            }
            _entities = null;
            _units = null;
            _peeps = null;
            _docks = null;
            _heatmaps = null;
            _byTemplate = null;
            _unitsByTag = null;
            _templates = null;
            _templatesByTag = null;
            _templatesByPrefix = null;
            base.Release();
        }

        //------------------------------------------------------------------------------------------
        // Templates

        /// <summary>
        /// Each template may name a parent in ident.parent; it then starts from the parent's
        /// sections, and its own keys replace the parent's one by one. Mod templates come after
        /// the built-in ones, carry their mod id, and replace a template of the same name.
        /// </summary>
        private void LoadTemplates()
        {
            _templates = new Dictionary<string, EntityTemplate>();
            _templatesByTag = new Dictionary<string, HashSet<EntityTemplate>>();
            _templatesByPrefix = new Dictionary<string, List<EntityTemplate>>();

            // Holds each template's merged table by name, so a child can inherit from a parent
            // that was itself a child and gets the grandparent's sections too. A parent must come
            // before its child, either earlier in the same list or among the built-in entries when
            // the child is in a mod.
            var raw = new Dictionary<string, Hashtable>();
            var file = ResourceUtil.LoadParseAndDeserialize<Hashtable>(TEMPLATES_PATH, ResourceType.SIONFile);
            // A missing or malformed built-in file is logged, but the mods' templates are still
            // read.
            if (file == null || !(file["entities"] is ArrayList))
            {
                Logger.Error("Failed to load entity templates: " + TEMPLATES_PATH);
            }
            else
            {
                AddTemplates(file["entities"] as ArrayList, null, raw);
            }

            // Mods are read in catalog order, so for a name used by two mods the later one wins.
            foreach (ModID modid in Game.serv.mods.GetEnabledMods())
            {
                ModSettings settings = Game.serv.mods.FindModSettingsOrNull(modid);
                if (settings != null && settings.entities != null)
                {
                    AddTemplates(settings.entities, modid.id, raw);
                }
            }

            foreach (var template in _templates.Values)
            {
                // Abstract templates stay findable by name but are left out of the tag index.
                if (template.unit != null && template.unit.tags != null && !template.unit.IsAbstract)
                {
                    foreach (string tag in template.unit.tags)
                    {
                        DictionaryUtil.Add(_templatesByTag, tag, template);
                    }
                }
            }
        }

        private void AddTemplates(ArrayList entries, string modid, Dictionary<string, Hashtable> raw)
        {
            foreach (object item in entries)
            {
                var entry = item as Hashtable;
                // An entry that is not a table, or has no string ident.template, gets a null name
                // and is skipped with an error.
                var ident = entry == null ? null : entry["ident"] as Hashtable;
                var name = ident == null ? null : ident["template"] as string;
                if (name == null)
                {
                    Logger.Error("Entity template without ident.template: " + (modid ?? "built-in"));
                    continue;
                }

                var parentname = ident["parent"] as string;
                if (parentname != null)
                {
                    var parent = raw.FindOrNull(parentname);
                    if (parent == null)
                    {
                        Logger.Error("Entity template " + name + " names a missing parent " + parentname);
                        continue;
                    }
                    entry = Inherit(parent, entry);
                }
                // The merged table is stored before deserializing, so it still serves as a parent
                // even when its own template fails to read.
                raw[name] = entry;

                var template = Game.serv.serializer.Deserialize<EntityTemplate>(entry);
                if (template == null || template.ident == null)
                {
                    Logger.Error("Failed to read entity template " + name);
                    continue;
                }
                // Null for built-in templates.
                template.ident.modid = modid;
                _templates[name] = template;
            }
        }

        /// <summary>
        /// Copies the parent's keys and lays the child's over them. Where both values are tables
        /// they merge recursively; any other child value, a list included, replaces the parent's
        /// whole. Parent {unit:{size:2, tags:[a]}} with child {unit:{size:3}} gives {unit:{size:3,
        /// tags:[a]}}.
        /// </summary>
        private static Hashtable Inherit(Hashtable parent, Hashtable child)
        {
            var result = new Hashtable();
            foreach (DictionaryEntry pair in parent)
            {
                // A shallow copy: nested tables that the child does not override are the parent's
                // own objects.
                result[pair.Key] = pair.Value;
            }
            foreach (DictionaryEntry pair in child)
            {
                var parentsection = result[pair.Key] as Hashtable;
                var childsection = pair.Value as Hashtable;
                result[pair.Key] = (parentsection != null && childsection != null) ? Inherit(parentsection, childsection) : pair.Value;
            }
            return result;
        }

        public EntityTemplate FindTemplate(string name)
        {
            // A null name gives null instead of reaching the dictionary lookup.
            return name == null ? null : _templates.FindOrNull(name);
        }

        public IEnumerable<EntityTemplate> FindTemplatesWithConfig<T>() where T : BaseConfig
        {
            // Lazily filtered, so the templates are scanned again on each enumeration.
            return _templates.Values.Where(t => t.HasConfig<T>());
        }

        public HashSet<EntityTemplate> GetCachedTemplatesByTagUnsafe(string tag)
        {
            // Null when no non-abstract unit template carries the tag.
            return _templatesByTag.FindOrNull(tag);
        }

        public List<EntityTemplate> GetCachedTemplatesByPrefix(string prefix)
        {
            var list = _templatesByPrefix.FindOrNull(prefix);
            if (list == null)
            {
                // An ordinal prefix match. An empty result is cached too, so a prefix that matches
                // nothing is not scanned again.
                list = _templates.Values.Where(t => t.template.StartsWith(prefix, StringComparison.Ordinal)).ToList();
                _templatesByPrefix[prefix] = list;
            }
            return list;
        }

        //------------------------------------------------------------------------------------------
        // Creating and destroying

        public Entity CreateByName(string name, int id = NEW_ID)
        {
            var template = FindTemplate(name);
            if (template == null)
            {
                Logger.Warning("Can't find entity template named " + name);
                return null;
            }
            return CreateByTemplate(template, id);
        }

        public Entity CreateByTemplate(EntityTemplate template, int id = NEW_ID)
        {
            // An explicit id, such as one taken from a save, is used as is.
            return Create(template, id == NEW_ID ? _nextid++ : id, null, false);
        }

        /// <summary>
        /// Data is set first, so every component already sees its id and data parts when it is
        /// created; components are added in the order of the template's sections, identity first.
        /// </summary>
        private Entity Create(EntityTemplate template, int id, EntityData data, bool loaded)
        {
            var entity = new Entity();
            entity.config = template;
            entity.events = new Listeners<EntityEventType>();
            entity.components = new EntityComponents();
            // Parts the passed data already has are kept; MakeData only adds the missing ones.
            entity.data = MakeData(template, data ?? new EntityData());
            entity.data.ident.id = id;

            entity.go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // Only the quad's mesh is kept: its collider is removed, so the entity has no physics
            // collider.
            UnityEngine.Object.Destroy(entity.go.GetComponent<Collider>());
            entity.go.name = template.template;

            var configs = new List<BaseConfig>();
            foreach (var slot in SLOTS)
            {
                var config = slot.config.GetValue(template) as BaseConfig;
                if (config != null)
                {
                    // The config decides which component class is added.
                    var component = entity.go.AddComponent(config.GetComponentType()) as BaseComponent;
                    slot.component.SetValue(entity.components, component);
                    entity.components.all.Add(component);
                    configs.Add(config);
                }
            }
            // Done as a second pass, so every component already exists in entity.components before
            // any OnAfterCreated runs. Index i pairs each component with its config because both
            // lists were appended in the same loop.
            for (int i = 0; i < configs.Count; i++)
            {
                entity.components.all[i].OnAfterCreated(entity, configs[i]);
            }

            if (id > 0)
            {
                // Registered before OnAfterEntityAdded, so components see the entity through Find
                // and the caches during that call.
                Register(entity);
                // Loading id 40 while _nextid is 10 moves it to 41, so a later new entity cannot
                // take 40.
                _nextid = Math.Max(_nextid, id + 1);
            }

            foreach (var component in entity.components.all)
            {
                // Loaded is true only on the Load path.
                component.OnAfterEntityAdded(loaded);
            }
            return entity;
        }

        /// <summary>
        /// Adds each data part whose config section the template has and the data lacks, so a
        /// loaded save written before a template gained a section still gets that part.
        /// </summary>
        private static EntityData MakeData(EntityTemplate template, EntityData data)
        {
            foreach (var slot in SLOTS)
            {
                // slot.data is null where EntityData has no field matching the section, and such
                // sections get no data part.
                if (slot.data != null && slot.data.GetValue(data) == null && slot.config.GetValue(template) != null)
                {
                    // The part's type needs a parameterless constructor.
                    slot.data.SetValue(data, Activator.CreateInstance(slot.data.FieldType));
                }
            }
            return data;
        }

        public void DestroyEntity(Entity entity, bool shutdown = false)
        {
            if (entity == null || entity.destroyed)
            {
                Logger.Warning("Tried to destroy a missing or destroyed entity");
                return;
            }

            // Components are told of removal while the entity is still registered, then it is
            // unregistered, and only then are they told of destruction.
            foreach (var component in entity.components.all)
            {
                component.OnBeforeEntityRemoved(shutdown);
            }
            // The identity check skips entities that never registered, such as id 0, and leaves
            // alone another entity that holds the same id in the table.
            if (entity.id > 0 && _entities.FindOrNull(entity.id) == entity)
            {
                Unregister(entity);
            }
            foreach (var component in entity.components.all)
            {
                component.OnBeforeDestroyed();
            }

            // Deactivated at once, so its components get no more updates in the frame before the
            // object goes.
            entity.go.SetActive(false);
            UnityEngine.Object.Destroy(entity.go);
            // Only go, events and config are cleared; data and components stay on the object.
            entity.go = null;
            entity.events = null;
            entity.config = null;
        }

        private void Register(Entity e)
        {
            _entities[e.id] = e;
            var config = e.config;
            // Adds the entity to the set for its template name.
            DictionaryUtil.Add(_byTemplate, config.template, e);
            _peeps.AddIfConfigPresent(e, config.peep);
            _docks.AddIfConfigPresent(e, config.dock);
            if (config.heatmap != null)
            {
                _heatmaps.Add(e);
            }
            if (config.unit != null)
            {
                _units[e.id] = e;
                if (config.unit.tags != null)
                {
                    foreach (string tag in config.unit.tags)
                    {
                        DictionaryUtil.Add(_unitsByTag, tag, e);
                    }
                }
            }
        }

        private void Unregister(Entity e)
        {
            _entities.Remove(e.id);
            var config = e.config;
            // The set is left in place even when it becomes empty.
            _byTemplate.FindOrNull(config.template)?.Remove(e);
            _peeps.RemoveIfConfigPresent(e, config.peep);
            _docks.RemoveIfConfigPresent(e, config.dock);
            _heatmaps.Remove(e);
            if (config.unit != null)
            {
                _units.Remove(e.id);
                if (config.unit.tags != null)
                {
                    // A tag's set goes with its last unit: callers read no set as no units.
                    foreach (string tag in config.unit.tags)
                    {
                        var tagged = _unitsByTag.FindOrNull(tag);
                        if (tagged != null && tagged.Remove(e) && tagged.Count == 0)
                        {
                            _unitsByTag.Remove(tag);
                        }
                    }
                }
            }
        }

        //------------------------------------------------------------------------------------------
        // Queries; the *Unsafe ones hand out the live collections, which callers must not change

        public Entity Find(int id)
        {
            Entity e;
            return _entities.TryGetValue(id, out e) ? e : null;
        }

        public bool ContainsEntityWithId(int id)
        {
            return _entities.ContainsKey(id);
        }

        public IEnumerable<Entity> GetAllEntities()
        {
            // A live view of the table, which changes as entities come and go.
            return _entities.Values;
        }

        public Dictionary<int, Entity> GetCachedUnitEntitiesUnsafe()
        {
            return _units;
        }

        public HashSet<Entity> GetCachedPeepEntitiesUnsafe()
        {
            return _peeps;
        }

        public HashSet<Entity> GetCachedDockEntitiesUnsafe()
        {
            return _docks;
        }

        public List<Entity> GetCachedHeatmapEntitiesUnsafe()
        {
            return _heatmaps;
        }

        /// <summary>
        /// Null when no entity of the template was ever made in this session.
        /// </summary>
        public HashSet<Entity> GetCachedEntitiesByTemplateUnsafe(string template)
        {
            return _byTemplate.FindOrNull(template);
        }

        public HashSet<Entity> GetCachedUnitsByTagUnsafe(string tag)
        {
            return _unitsByTag.FindOrNull(tag);
        }

        public bool UnitExistsByTemplate(string template)
        {
            var set = GetCachedEntitiesByTemplateUnsafe(template);
            return set != null && set.Count > 0;
        }

        public List<GameObject> MakeListOfAllUnits()
        {
            return _units.Values.Select(e => e.go).ToList();
        }

        //------------------------------------------------------------------------------------------
        // Save and load: each entity of a template that is not transient is kept as its template
        // name and its data, and is made again with the same id on load.

        public Hashtable Save()
        {
            var list = new ArrayList();
            foreach (var e in _entities.Values)
            {
                // Transient entities are not written out, but their ids were already counted into
                // _nextid.
                if (!e.config.ident.transient)
                {
                    var entry = new Hashtable();
                    entry["template"] = e.config.template;
                    entry["data"] = Game.serv.serializer.Serialize(e.data);
                    list.Add(entry);
                }
            }
            var result = new Hashtable();
            // Saved so that after a load new ids continue above every id handed out before,
            // including transient ones.
            result["nextid"] = _nextid;
            result["entities"] = list;
            return result;
        }

        public void Load(Hashtable data)
        {
            // Entities made while loading (a custodian's cart) take new ids above the saved ones.
            if (data.ContainsKey("nextid"))
            {
                // Convert accepts whatever numeric type the parser produced for the value.
                _nextid = Math.Max(_nextid, Convert.ToInt32(data["nextid"]));
            }
            var list = data["entities"] as ArrayList;
            if (list != null)
            {
                foreach (object item in list)
                {
                    var entry = item as Hashtable;
                    var name = entry == null ? null : entry["template"] as string;
                    var template = FindTemplate(name);
                    // Entries whose template no longer exists, for example one from a mod that has
                    // since been disabled, are not deserialized and get skipped.
                    var edata = template == null ? null : Game.serv.serializer.Deserialize<EntityData>(entry["data"]);
                    // Ids of 0 or below would not register, and a duplicate would overwrite the
                    // registered entity, so both are rejected.
                    if (edata == null || edata.ident == null || edata.ident.id <= 0 || _entities.ContainsKey(edata.ident.id))
                    {
                        Logger.Warning("Skipped loading an entity of template " + name);
                        continue;
                    }
                    // Made through Create directly, so the saved id and data are kept instead of a
                    // new id being drawn.
                    Create(template, edata.ident.id, edata, true);
                }
            }
        }

        //------------------------------------------------------------------------------------------
        // Matches each config section of a template with the component and data part of the
        // same name.

        private class Slot
        {
            /// <summary>
            /// A public field of EntityTemplate whose type derives from BaseConfig.
            /// </summary>
            public FieldInfo config;
            public FieldInfo component;
            /// <summary>
            /// Null where EntityData has no field of the section's name.
            /// </summary>
            public FieldInfo data;
        }

        /// <summary>
        /// Built once when the class is first used, one slot per config field of EntityTemplate, in
        /// the order reflection returns them.
        /// </summary>
        private static readonly List<Slot> SLOTS = typeof(EntityTemplate).GetFields()
            .Where(f => typeof(BaseConfig).IsAssignableFrom(f.FieldType))
            .Select(f => new Slot {
                config = f,
                component = typeof(EntityComponents).GetField(f.Name),
                data = typeof(EntityData).GetField(f.Name),
            })
            .ToList();
    }
}
