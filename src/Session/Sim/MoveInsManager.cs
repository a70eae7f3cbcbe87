using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Music;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Systems.Events;
using Game.UI.Session;
using Game.UI.Session.MoveIns;
using Game.UI.Session.HUD;
using Game.Util;
using MideTra.Math;
using UnityEngine;
using Input = Game.Session.Input;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Input;
using Game.Systems;

namespace Game.Session.Sim
{
    /// <summary>
    /// Drives tenant move-ins and move-outs: advertising per move-ins entry, candidate generation,
    /// paying for and placing new units, and move-out records with rubble and a ticker. Only _state
    /// is saved; _entries is rebuilt from settings and mods on Initialize.
    /// </summary>
    public class MoveInsManager : SubManager<SimManager>, ISaveLoadProvider
    {

        /// <summary>
        /// Shared scratch list for CanMoveIn. It is cleared after every use, so it must not be read
        /// across calls or used re-entrantly.
        /// </summary>
        private static FeedbackRequirementList tmp_list = new FeedbackRequirementList();

        // -----------------------------------------------------------------------------------------------

        private const int DAILY_ADD_HOUR = 0;                                       // ugh

        // -----------------------------------------------------------------------------------------------

        public enum CanStartAdvertisingResult 
        {
            Success,
            FailedCannotAfford,
            FailedRequirements
        }

        // -----------------------------------------------------------------------------------------------

        private SimManager _manager;
        /// <summary>
        /// Initialized inline and never nulled in Release, so Save still has a state object to
        /// serialize after release. Load replaces the whole object.
        /// </summary>
        private MoveInsManagerState _state = new MoveInsManagerState();             // we want this to be used in save game, so avoid nulling it out on release
        /// <summary>
        /// Maps a MoveInsDefinition id to its entries, the base entries from settings followed by
        /// any that mods add.
        /// </summary>
        private Dictionary<string, List<MoveInsEntry>> _entries = new Dictionary<string, List<MoveInsEntry>>();

        public MoveInsManager()
        {
        }

        // -----------------------------------------------------------------------------------------------

        public MoveInOutStats stats { get { return _state.stats; } }

        // -----------------------------------------------------------------------------------------------

        public void Initialize(SimManager manager)
        {
            // Entries must exist before the listeners are added, because OnEntityCreated and the
            // start handlers look up entries through _entries.
            _manager = manager;
            // Reset before the refresh, because RefreshMoveinsEntries uses Add, which throws on a
            // duplicate definition id if stale keys remain.
            _entries = new Dictionary<string, List<MoveInsEntry>>();
            RefreshMoveinsEntries();

            // Listeners are removed in Release in reverse order. Each handler added here needs a
            // matching RemoveListener there.
            ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated);
            ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnFirstInitialization);
            ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnLoadedFromFile);
        }

        public void Release()
        {
            ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnLoadedFromFile);
            ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnFirstInitialization);
            ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated);

            // Only the entries and the manager link are dropped. _state survives release.
            DictionaryUtil.Clear(_entries);
            _manager = null;
        }

        // -----------------------------------------------------------------------------------------------

        private IRandom GetRng()
        {
            // Uses a named player stream, so move-in rolls draw from their own sequence and do not
            // shift other random streams.
            return ctx.sim.player.GetRng("moveins");
        }

        // -----------------------------------------------------------------------------------------------

        internal void DoMinuteUpdate()
        {
            // Checked every sim minute, so an ad finishes within one minute of its wait expiring.
            UpdateAdvertising();
        }

        internal void DoHourlyUpdate()
        {
            long currentHour = ctx.clock.currentHourOfDay;
            // Daily candidates are added once per day, on the hour equal to DAILY_ADD_HOUR.
            if (currentHour == DAILY_ADD_HOUR)
            {
                ProcessDailyAdds();
            }

            // Runs every hour whatever the hour of day, so expired move-out records go away and
            // the ticker hides without player action.
            PruneExpiredRecords();
        }

        // -----------------------------------------------------------------------------------------------

        private void OnEntityCreated(GameEvent gev)
        {
            Entity entity = ctx.entityman.Find(gev.eid);
            // Only empty spaces created by the player fill their instant tenant list. Other
            // entities are ignored.
            if (entity.config.emptyspace != null)
            {
                OnEmptySpaceMoveIn(entity);
            }
        }

        // -----------------------------------------------------------------------------------------------

        private void OnFirstInitialization(GameEvent gev)
        {
            PrePopulateAdvertising();
        }

        // -----------------------------------------------------------------------------------------------

        private void OnLoadedFromFile(GameEvent gev)
        {
            // During a tutorial, saved ad results are thrown away and rebuilt, so the tutorial
            // always begins with freshly generated candidates.
            if (serv.tutorial.IsAnyRunning)
            {
                _state.entries.Clear();
                PrePopulateAdvertising();
            }
        }

        // -----------------------------------------------------------------------------------------------

        private EconomySettings settings
        {
            get { return serv.globals.settings.economy; }
        }

        // -----------------------------------------------------------------------------------------------

        private void RefreshMoveinsEntries()
        {
            foreach (MoveInsDefinition moveinDef in settings.moveins)
            {
                // Null definitions, ids or entry lists in settings are skipped instead of failing
                // the whole load.
                if (moveinDef != null && moveinDef.id != null && moveinDef.entries != null)
                {
                    _entries.Add(moveinDef.id, new List<MoveInsEntry>(moveinDef.entries));
                }
            }

            IEnumerable<ModID> enabledMods = serv.mods.GetEnabledMods();
            foreach (var modid in enabledMods)
            {
                ModSettings setting = serv.mods.FindModSettingsOrNull(modid);
                // A mod can only extend a definition id that the base settings already declare.
                // Entries for unknown ids are ignored.
                if (setting != null && setting.movein != null && setting.movein.entries != null && _entries.ContainsKey(setting.movein.id))
                {
                    foreach (var entry in setting.movein.entries)
                    {
                        DictionaryUtil.Add(_entries, setting.movein.id, entry);
                    }
                }
            }
            
        }

        // -----------------------------------------------------------------------------------------------

        public MoveInsDefinition FindDefByEntryId(string entryid)
        {
            List<MoveInsDefinition> defs = settings.moveins;
            for (int i = 0, count = defs.Count; i < count; ++i)
            {
                MoveInsDefinition def = defs[i];
                // An instant definition matches only its own instant id. Its regular entries are
                // not searched.
                if (def.instant != null && def.instant.id == entryid)
                {
                    return def;
                }
                else if (def.instant == null && FindEntry(def, entryid) != null)
                {
                    return def;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry with this id across all definitions, in settings order. Instant
        /// ids are not matched here.
        /// </summary>
        public MoveInsEntry FindEntry(string entryid)
        {
            List<MoveInsDefinition> defs = settings.moveins;
            for (int i = 0, count = defs.Count; i < count; ++i)
            {
                MoveInsDefinition def = defs[i];

                MoveInsEntry entry = FindEntry(def, entryid);
                if (entry != null)
                {
                    return entry;
                }
            }

            return null;
        }

        public MoveInsEntry FindEntry(MoveInsDefinition def, string entryid)
        {
            if (def == null || def.id == null)
            {
                // The message says "def entries null" when the definition exists but has no id.
                Logger.Error("Failed to find entry " + entryid + " / " + (def != null ? "def entries null" : "def null"));
                return null;
            }

            // A definition with no entry list in _entries yields null, not an error.
            List<MoveInsEntry> entries = DictionaryUtil.FindOrNull(_entries, def.id);
            if (entries != null)
            {
                for (int k = 0, count = entries.Count; k < count; ++k)
                {
                    if (entries[k].id == entryid)
                    {
                        return entries[k];
                    }
                }
            }

            return null;
        }

        public MoveInsEntryStatus FindSavedStatus(string entryid)
        {
            // Creates and stores an empty status on first lookup, so this never returns null.
            return _state.FindOrMake(entryid);
        }

        // -----------------------------------------------------------------------------------------------

        public void ShowEmptySpaceDialog(Entity e)
        {
            // Dismisses an open one-time hint so it does not stay over the dialog.
            if(ctx.hud.onetimehints.showing)
            {
                ctx.hud.onetimehints.OnCancel();
            }


            // A space with no matching definition gives null here, and falls back to the ad
            // dialog.
            MoveInsDefinition def = FindDefinitionGivenSpaceTypeAndSize(e);
            // Instant definitions skip advertising. The tenant list is regenerated now and shown
            // at once.
            if (def != null && def.instant != null)
            {
                // we can just get the instant list now
                OnEmptySpaceMoveIn(e);
                ctx.hud.tenantsdialog.Show(e, def.instant.id, true);
            }
            else
            {
                ctx.hud.addialog.Show(e);
            }
        }

        public void HideEmptySpaceDialog(Entity e)
        {
            ctx.hud.tenantsdialog.Hide();
            ctx.hud.addialog.Hide();
        }

        // -----------------------------------------------------------------------------------------------

        public MoveInsDefinition FindDefinitionGivenSpaceTypeAndSize(Entity e)
        {
            // The caller must pass an empty-space entity. Its type and footprint size choose the
            // definition.
            Debug.Assert(e.config.emptyspace != null);
            EmptySpaceType spaceType = e.config.emptyspace.type;
            GridPos spaceSize = e.config.placement.size;
            return FindDefinitionGivenSpaceTypeAndSize(spaceType, spaceSize);
        }

        // -----------------------------------------------------------------------------------------------

        public List<MoveInsEntry> FindMoveInsEntryList(MoveInsDefinition def)
        {
            return def != null ? DictionaryUtil.FindOrNull(_entries, def.id) : null;
        }

        // -----------------------------------------------------------------------------------------------

        private MoveInsDefinition FindDefinitionGivenSpaceTypeAndSize(EmptySpaceType type, GridPos size)
        {
            List<MoveInsDefinition> defs = settings.moveins;
            for(int i = 0; i < defs.Count; ++i)
            {
                MoveInsDefinition def = defs[i];
                // The first definition in settings order wins when several share a type and size.
                if (def.type == type && def.size.Equals(size))
                {
                    return def;
                }
            }

            Logger.Warning($"Failed to find moveins definition that would match type={type}, size={size}");

            return null;
        }

        // -----------------------------------------------------------------------------------------------

        public CanStartAdvertisingResult CanStartAdvertising(string entryid)
        {
            MoveInsEntry entry = FindEntry(entryid);
            // Requirements are checked before cost, so an entry that is both locked and
            // unaffordable reports FailedRequirements.
            if (entry.reqs != null && !entry.reqs.AllSatisfied(null)) 
                return CanStartAdvertisingResult.FailedRequirements;

            // The cost is evaluated again in StartAdvertising, so both calls must give the same
            // value for the check to hold.
            Money price = (Money)entry.cost.Evaluate();
            if (!_manager.player.CanSpend(price))
                return CanStartAdvertisingResult.FailedCannotAfford;

            return CanStartAdvertisingResult.Success;
        }

        public void StartAdvertising(string entryid, Entity e)
        {
            MoveInsDefinition def = FindDefByEntryId(entryid);
            MoveInsEntry entry = FindEntry(def, entryid);
            MoveInsEntryStatus status = FindSavedStatus(entryid);

            Money price = (Money) entry.cost.Evaluate();
            // DoAdd is used with the evaluated price for a one-time expense, the same way
            // PerformMoveIn pays its build cost.
            _manager.player.DoAdd(price, Reason.OtherOneTimeExpense, e);

            float hours = def.waithours.Evaluate();
            // Each ad rolls its wait in hours when it starts, so ads started at once can finish at
            // different times.
            status.StartAdvertising(hours);
        }

        // -----------------------------------------------------------------------------------------------

        private void UpdateAdvertising()
        {
            foreach (KeyValuePair<string, MoveInsEntryStatus> kv in _state.entries)
            {
                MoveInsEntryStatus s = kv.Value;
                // Only running ads are checked. A finished ad keeps its candidates until they are
                // taken or declined.
                if (s.status == MoveInsEntryStatus.AdType.AdStarted)
                {
                    float secondsLeft = s.AdvertisingSecondsLeft();
                    if (secondsLeft <= 0)
                    {                    
                        // ComputeAdResults changes only the status object, not the dictionary, so
                        // iterating over it here stays valid.
                        ComputeAdResults(s, kv.Key);
                    }
                }
            }
        }

        // -----------------------------------------------------------------------------------------------

        private void PrePopulateAdvertising()
        {
            // Runs on a fresh game and for tutorials: every non-instant entry starts with finished
            // results, so candidates exist with no advertising.
            List<MoveInsDefinition> defs = settings.moveins;
            foreach (MoveInsDefinition def in defs)
            {
                // special "instant" version of moveins is a "do it now" without advertising
                if (def.instant == null)
                {
                    List<MoveInsEntry> entries = DictionaryUtil.FindOrNull(_entries, def.id);
                    if (entries != null)
                    {
                        foreach (MoveInsEntry entry in entries)
                        {
                            MoveInsEntryStatus s = new MoveInsEntryStatus();
                            // Overwrites any existing status for the id, dropping earlier
                            // candidates.
                            _state.entries[entry.id] = s;
                            ComputeAdResults(s, entry.id);
                        }
                    }
                }
            }
        }
        
        // -----------------------------------------------------------------------------------------------

        private void ProcessDailyAdds()
        {
            foreach (KeyValuePair<string, MoveInsEntryStatus> kv in _state.entries)
            {
                MoveInsEntryStatus s = kv.Value;
                // Every saved status is tried, including finished or idle ones.
                // MaybeAddDailyCandidate applies the cap.
                MaybeAddDailyCandidate(s, kv.Key);            
            }
        }

        // -----------------------------------------------------------------------------------------------

        public void OnAdSelected(Entity emptyspace, string entryid)
        {
            ctx.hud.tenantsdialog.Show(emptyspace, entryid, false);
        }

        public void OnReturnToAds(Entity emptyspace)
        {
            ctx.hud.tenantsdialog.Hide();
            ctx.hud.addialog.Show(emptyspace);
        }

        public Money GetMoveInCost(UnitInstanceData unit, Entity emptyspace)
        {
            GridPos gridPos = emptyspace.components.placement.GetGridPosition();
            // The template is looked up by the unit's template id, not taken from the candidate
            // object.
            EntityTemplate template = ctx.entityman.FindTemplate(unit.template);     // units should recreate templates in demand when moving in
            // The cost depends on the grid position of the space as well as the template.
            Money cost = (Money)template.unit.buildcost.Evaluate(gridPos, template);
            return cost;
        }

        public bool CanMoveIn(UnitInstanceData unit, Entity emptyspace)
        {
            Money cost = GetMoveInCost(unit, emptyspace);
            if (!_manager.player.CanSpend(cost))
                return false;

            EntityTemplate template = unit.FindTemplate();
            // Requirements depend on both the unit and the target space. The shared list is
            // cleared before returning, whatever the result.
            MoveInUtil.PopulateMoveInRequirements(template, emptyspace, tmp_list);
            bool all_valid = tmp_list.AllValid();
            tmp_list.Clear();
            if (!all_valid)
                return false;
            
            return true;
        }

        public Entity PerformMoveIn(MoveInsDefinition def, string entryid, UnitInstanceData unit, Entity emptyspace)
        {
            // Checked again at commit time, since money or requirements may have changed since the
            // dialog was shown.
            bool canMove = CanMoveIn(unit, emptyspace);
            if (!canMove)
            {
                Logger.Warning("No longer possible to move in!");
                return null;
            }

            // The candidate is taken from the ad before payment. When the last one goes, the ad
            // returns to NotAdvertising.
            RemoveFromSavedResults(entryid, unit);

            // The position is read before the space is destroyed, because the new unit is placed
            // on the same tile.
            GridPos gridpos = emptyspace.data.placement.gridpos;        
            EntityTemplate template = ctx.entityman.FindTemplate(unit.template);     // units should recreate templates in demand when moving in
                    
            // pay the bill:
            Money cost = GetMoveInCost(unit, emptyspace);
            // Charged through DoAdd with the BuildCost reason. The purchase sound plays only when
            // the cost is non-zero.
            _manager.player.DoAdd(cost, Reason.BuildCost, emptyspace);
            if ((int)cost != 0)
                serv.audio.PlayUISFX(UIEffectType.Purchase);
                
            // destroy the emptry space entity and replace it with a new one, skipping the destroy costs (since it's replaced and all that)
            ctx.board.DestroyEntity(emptyspace, playerInitiated: true, "move-in");
            // Created immediately, so the components below exist when the recipe is applied.
            Entity unitentity = ctx.board.CreateEntity(template, gridpos, enabled:true);
            unitentity.components.unit.PopulateFromRecipe(unit);
            // Must follow PopulateFromRecipe, so the base values saved are those of the new
            // tenant.
            unitentity.components.unit.SaveStatsOnMoveIn();        //store the current unit stat/mood offsets as their base values in moveins data
            unitentity.components.placement.StartBuilding(unitentity.components.placement.NeedsBuiltInstantly());
            // The event is sent after setup. OnEntityCreated ignores it because a unit has no
            // emptyspace config.
            ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, unitentity.id, gridpos);

            return unitentity;
        }

        // -----------------------------------------------------------------------------------------------

        private void RemoveFromSavedResults(string entryid, UnitInstanceData unit)
        {
            MoveInsEntryStatus status = _state.FindOrMake(entryid);
            // Removes by reference, so the unit passed in must be the same instance that is held
            // in candidates.
            status.candidates.Remove(unit);        
            if (status.candidates.Count == 0)
                status.status = MoveInsEntryStatus.AdType.NotAdvertising;
        }

        // -----------------------------------------------------------------------------------------------

        public void DeclineAllCandidates(Entity e, string entryid)
        {
            MoveInsEntryStatus status = _state.FindOrMake(entryid);
            // Resets the ad fully: status, candidates and ad time. The player then returns to the
            // ad list.
            status.status = MoveInsEntryStatus.AdType.NotAdvertising;
            status.candidates.Clear();
            status.adtime = 0;

            ctx.hud.tenantsdialog.Hide();
            ctx.hud.addialog.Show(e);
        }

        // -----------------------------------------------------------------------------------------------


        public static bool CanCandidateOccupyThisSpace(MoveInsDefinition def, EntityTemplate candidate)
        {
            // some units are invisible to move-ins, usually because they move in via other means
            ResidenceConfig res = candidate.residence;
            // Templates whose move-in visibility requirements fail are never offered, whatever
            // their size.
            if (res != null && res.moveinvisreqs != null && !res.moveinvisreqs.AllSatisfied())
                return false;

            // Footprint size must match the definition exactly. The space type is not checked
            // here.
            return candidate.placement.size.Equals(def.size);
        }

        public void ComputeAdResults(MoveInsEntryStatus s, string entryid)
        {
            // Cleared first, so results replace earlier candidates. A missing def or entry leaves
            // the list empty but still marked finished.
            s.candidates.Clear();

            MoveInsDefinition def = FindDefByEntryId(entryid);
            MoveInsEntry entry = FindEntry(def, entryid);
            if (def != null && entry != null)
            {
                s.candidates.AddRange(GenerateCandidatesAll(def, entry));
            }

            s.status = MoveInsEntryStatus.AdType.AdFinished;
        }

        public void MaybeAddDailyCandidate(MoveInsEntryStatus s, string entryid)
        {
            MoveInsDefinition def = FindDefByEntryId(entryid);
            if(def == null)
            {
                Logger.Warning("Can't find moveins definition for " + entryid);
                return;
            }

            if(def.instant != null)
            {
                // special "instant" version doesn't create candidates in the background, so never add new ones here
                // ex - the rubble removal
                return;
            }

            MoveInsEntry entry = FindEntry(def, entryid);
            if (def == null || entry == null)
                return;

            // The cap uses floor of maxresults. Evaluating to 3.9 allows 3 candidates.
            int max = (int) Math.Floor(def.maxresults.Evaluate());
            if (s.candidates.Count >= max)
            {
                return;
            }

            // A missing probability counts as 0, so no daily add happens unless the instant-build
            // cheat forces one.
            float probability = def.dailyaddprobability != null ? def.dailyaddprobability.Evaluate() : 0;
            bool addNow = GetRng().GenerateFloat() < probability;
            // The random draw happens even when the cheat forces an add, so the stream advances
            // the same way either way.
            if (!addNow && !serv.globals.settings.cheats.forceinstantbuild)
                return;

            s.candidates.AddRange(GenerateCandidatesCount(def, entry, count:1));        
            // Adding a candidate marks the entry finished, even if it was idle, so it shows up as
            // available.
            s.status = MoveInsEntryStatus.AdType.AdFinished;
        }

        private List<UnitInstanceData> GenerateCandidatesAll(MoveInsDefinition def, MoveInsEntry entry)
        {
            int lo = (int)Math.Floor(def.minresults.Evaluate());
            int hi = (int)Math.Floor(def.maxresults.Evaluate());
            int count = 0;
            // If max is below min, count stays 0 and no candidates are generated.
            if (hi < lo)
            {
                Logger.Warning("Invalid min/max values for " + def.id + " found min=" + lo + ", max=" + hi);
            }
            else
            {
                // The upper bound is exclusive, so hi + 1 makes max reachable. min=1, max=3 gives
                // 1, 2 or 3.
                count = GetRng().Generate(lo, hi + 1);
            }

            return GenerateCandidatesCount(def, entry, count);
        }

        /// <summary>
        /// Turns a template into a UID specific to someone that can move in.
        /// </summary>
        private UnitInstanceData MakeInstanceData(EntityTemplate template)
        {
            return UnitInstanceData.Make(template, GetRng());
        }

        private List<UnitInstanceData> GenerateCandidatesCount(MoveInsDefinition def, MoveInsEntry entry, int count)
        {
            List<EntityTemplate> templates = PickCandidateTemplates(GetRng(), FindAllCandidateTemplates(def, entry.tags), count);
            return ListUtil.SelectIntoNewList(templates, MakeInstanceData);
        }

        /// <summary>
        /// Instant definitions offer one instance per eligible template, with no random count or
        /// picks.
        /// </summary>
        private List<UnitInstanceData> GenerateAllPossibleCandidates(MoveInsDefinition def)
        {
            List<EntityTemplate> templates = FindAllCandidateTemplates(def, def.instant.tags);
            return ListUtil.SelectIntoNewList(templates, MakeInstanceData);
        }

        private List<EntityTemplate> PickCandidateTemplates(IRandom rng, List<EntityTemplate> templates, int count)
        {
            List<EntityTemplate> results = new List<EntityTemplate>();
            if (templates.Count > 0)
            {
                // Picks with replacement, so one template can appear more than once. An empty pool
                // yields an empty list.
                for (int i = 0; i < count; ++i)
                    results.Add(rng.PickElement(templates));
            }
            return results;
        }

        private List<EntityTemplate> FindAllCandidateTemplates(MoveInsDefinition def, TagList tags)
        {
            // A set, so a template matching several tags is counted once and is not weighted more
            // in picks.
            HashSet<EntityTemplate> hset = new HashSet<EntityTemplate>();
            foreach (string tag in tags)
            {
                // The cached set is only read and filtered here, never modified.
                HashSet<EntityTemplate> results = ctx.entityman.GetCachedTemplatesByTagUnsafe(tag);
                if(results != null)
                {
                    IEnumerable<EntityTemplate> filtered = results.Where((tmpl) => { return CanCandidateOccupyThisSpace(def, tmpl); } );
                    hset.UnionWith(filtered);
                }
            }

            // The list order comes from the hash set, so it is not stable.
            return new List<EntityTemplate>(hset);
        }

        // -----------------------------------------------------------------------------------------------

        private void OnEmptySpaceMoveIn(Entity e)
        {
            MoveInsDefinition def = FindDefinitionGivenSpaceTypeAndSize(e);
            // Spaces with an instant definition rebuild their tenant list. All others only get the
            // advertising hint.
            if (def != null && def.instant != null && def.instant.tags != null)
            {
                RefreshInstantTenantList(def);

                if (def.type == EmptySpaceType.Residential)
                {
                    ctx.hud.onetimehints.MaybeShowHintLoc("ui.moveins.hint.c", 0);
                }
            }
            else
            {
                ctx.hud.onetimehints.MaybeShowHintLoc("ui.moveins.hint.a", 0);
            }
        }

        private void RefreshInstantTenantList(MoveInsDefinition def)
        {
            MoveInsEntryStatus status = FindSavedStatus(def.instant.id);
            // The list is replaced wholesale, so each visit regenerates fresh instant tenants.
            status.candidates = GenerateAllPossibleCandidates(def);
            status.status = MoveInsEntryStatus.AdType.AdFinished;
        }

        // -----------------------------------------------------------------------------------------------

        // Starts the Move-in route for the renter service template
        public void StartMovingInService(EntityTemplate template)
        {
            UnitInstanceData recipe = UnitInstanceData.Make(template, GetRng());
            serv.input.Push(new MoveInUnitInputMode(recipe));        
            ctx.hud.servicesdialog.Hide();
        }

        // -----------------------------------------------------------------------------------------------

        /// <summary>
        /// Removes move-out records that are ready for expiration, and hides the move-out ticker if none are left.
        /// </summary>
        public bool PruneExpiredRecords()
        {
            List<MoveOutUnitRecord> records = this.stats.records;
            bool pruned = false;
            // Walks backward because SwapRemoveAt moves the last element into slot i, and that
            // element was already checked.
            for (int i = records.Count - 1; i >= 0; --i)
            {
                if (records[i].IsReadyForExpiration())
                {
                    ListUtil.SwapRemoveAt(records, i);                
                    pruned = true;
                }
            }

            if (pruned)
                MaybeHideMoveOutTicker();

            return pruned;
        }

        private void PanToMoveOutLocations()
        {
            // The cycle resets when nothing is left, so the next pan starts at the first record.
            if (stats.records.Count == 0)
            {
                _lastMoveOutIndex = -1;
                return;
            }

            // Each ticker click moves to the next record and wraps. After pruning, a stale index
            // is kept in range by the modulo.
            _lastMoveOutIndex = (_lastMoveOutIndex + 1) % stats.records.Count;
            MoveOutUnitRecord record = stats.records[_lastMoveOutIndex];
            WorldPos worldPos = ((GridPosF)record.pos).ToWorldPos();
            serv.camera.SetPosition(worldPos, tween: true);
        }

        public void OnRubbleRemoval(Entity rubble)
        {
            MoveOutUnitRecord record = stats.FindByRubbleId(rubble.id);
            if(record != null)
            {
                // Drops the rubble reference so the record can expire once its rubble is gone.
                record.rubbleIds.Remove(rubble.id);
                PruneExpiredRecords();
            }
        }

        // -----------------------------------------------------------------------------------------------

        private int _lastMoveOutIndex = -1;

        public void MoveOutAndReplaceWithTrash(Entity entity, MoveOutType type)
        {
            // Read before destroy, since the entity's data and config are needed to place the
            // rubble.
            GridPos gridpos = entity.data.placement.gridpos;                
            PlacementConfig config = entity.config.placement;

            // Effects spawn while the entity still exists.
            VfxUtil.MaybeSpawnBuildFx(entity.config, gridpos);

            if(entity.components.prestige != null)
            {
                // this is mostly to handle move-out from negative prestige, we'll always have some small pentalty for eviction
                // but the idea here is that if you don't care about the unit, then they haven't much good to say - for example
                // this way you can get negative opinions of a resident by destroying their residence, since they don't leave a rubble
                // pile that can be bulldozed
                bool evicted = type == MoveOutType.Evicted;
                entity.components.prestige.ApplyMoveOutPenalty(evicted);
            }
            // Recorded before destroy, since MoveOutUnitRecord.Make reads the live entity.
            MoveOutUnitRecord record = RecordMoveOut(entity, type);
            serv.audio.PlayUISFX(FindSFX(type, entity.config, entity.data.ident.rng));

            ctx.board.DestroyEntity(entity, playerInitiated: true, "move-out");

            // create temporary blockers to keep it clean and break up the tiles
            bool add_trash = type != MoveOutType.DeletedNoTrash;
            // Every move-out type except DeletedNoTrash leaves rubble on each footprint tile, and
            // the record links to it.
            if (add_trash)
            {
                AddTrash(config, gridpos, record);
            }
        }

        private MoveOutUnitRecord RecordMoveOut(Entity e, MoveOutType type)
        {
            float now = ctx.clock.elapsedSimSeconds;

            // Only unhappy departures update lastMoveOutTime. Deletions and evictions do not.
            if (type == MoveOutType.LeftUnhappy)
            {
                stats.lastMoveOutTime = now;
            }
            MoveOutUnitRecord moRecord = MoveOutUnitRecord.Make(e, now, type);
            stats.records.Add(moRecord);
            MaybeShowMoveOutTicker(type);
            return moRecord;
        }

        private UIEffectType FindSFX(MoveOutType type, EntityTemplate tmpl, IRandom rng)
        {
            switch(type)
            {
                case MoveOutType.DeletedNoTrash:
                case MoveOutType.DeletedWithTrash:
                case MoveOutType.Evicted:
                    // Residences, offices and services count as major and draw from the larger
                    // destroy sounds.
                    bool major = tmpl.residence != null || tmpl.office != null || tmpl.service != null;
                    List<UIEffectType> picks = major ? UIEffects.DESTROY_MAJOR : UIEffects.DESTROY_MINOR;
                    return rng.PickElement(picks);                
                case MoveOutType.LeftUnhappy:
                    return UIEffectType.MoveOut;
            }

            return UIEffectType.MoveOut;
        }

        private void AddTrash(PlacementConfig config, GridPos gridpos, MoveOutUnitRecord record)
        {
            config.ForEachFootprintPosition(ctx.board.grid, gridpos, (pos) => 
                {
                    Entity trash = ctx.board.CreateEntity("trash-moveout", pos);
                    ctx.events.Send(GameEventType.TrashAdded, trash.id, pos);

                    record.rubbleIds.Add(trash.id);
                });
        }

        #region tickers
        private static bool IsMoveOutTicker(TickerEntry ticker)
        {    
            TickerEntryText typed = ticker as TickerEntryText;
            // The bulldozer icon is what marks the move-out ticker, so only one is shown at a
            // time.
            return typed != null && typed.iconkey == TickerEntryText.ICON_BULLDOZER;
        }

        private void MaybeShowMoveOutTicker(MoveOutType type)
        {
            // Only unhappy departures raise the ticker.
            if (type != MoveOutType.LeftUnhappy)
            {
                // only show on unhappy - if you demolish a pothole or play with the map editor we don't need beep boops
                return;
            }

            List<TickerEntry> tickers = ctx.hud.tickers.GetTickersUnsafe();
            
            TickerEntry existing = tickers.Find(IsMoveOutTicker);
            if (existing == null)
            {
                // Times out after 60. Clicking it pans between move-out records.
                ctx.hud.tickers.Add(new TickerEntryText(TickerEntryText.ICON_BULLDOZER,
                                                        Loc.Get("ui.unitinfo.rubble.ticker"),
                                                        PanToMoveOutLocations,
                                                        seconds: 60));
            }
        }

        private void MaybeHideMoveOutTicker()
        {
            // The ticker is removed only when no records remain.
            if(stats.records.Count == 0)
            {
                List<TickerEntry> tickers = ctx.hud.tickers.GetTickersUnsafe();
                TickerEntry existing = tickers.Find(IsMoveOutTicker);
                if(existing != null)
                {
                    ctx.hud.tickers.Remove(existing);
                }
            }
        }
        #endregion tickers

        // -----------------------------------------------------ISaveLoadProvider-------------------------------------------------

        public Hashtable Save()
        {
            Hashtable results = new Hashtable();
            results.Add("state", serv.serializer.Serialize(_state));
            return results;
        }

        public void Load(Hashtable data)
        {
            // A missing key leaves the current state as it is.
            if (data.ContainsKey("state"))
            {
                _state = serv.serializer.Deserialize<MoveInsManagerState>(data["state"]);
            }
        }

    }
}
