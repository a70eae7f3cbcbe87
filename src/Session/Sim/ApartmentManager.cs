using Game;
using Game.Entities.Config;
using Game.Session.Entities;
using Game.Services;
using Game.Services.Settings;
using Game.Systems.Events;
using Game.Session.Entities.Data;
using Game.Util;
using MideTra.Math;
using System.Collections;
using System.Collections.Generic;

namespace Game.Session.Sim
{
	/// <summary>
	/// Top manager for all aspects of apartment system.
	/// </summary>
	public class ApartmentManager : SubManager<SimManager>, ISaveLoadObserver, global::Game.Services.ISaveLoadProvider
	{
		/// <summary>
		/// Owns the per-waitlist applicant counts and the cache of residences currently open for
		/// rent; created in Initialize and nulled in Release.
		/// </summary>
		public WaitListManager waitlists { get; private set; }

		public void Initialize(SimManager manager)
		{
			waitlists = new WaitListManager();
			waitlists.Initialize(this);
			// Move-in and move-out events keep the for-rent cache in step with residence status,
			// so the hourly update never has to scan all entities.
			ctx.events.AddListener(GameEventType.ApartmentMoveIn, RemoveFromRentables);
			ctx.events.AddListener(GameEventType.ApartmentMoveOut, AddToRentables);
			ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnConstructionFinish);
			ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnDestroyedByPlayer);
		}

		/// <summary>
		/// Listeners are removed before the waitlist manager is released, so no late event can
		/// reach a nulled waitlists field.
		/// </summary>
		public void Release()
		{
			ctx.events.RemoveListener(GameEventType.ApartmentMoveIn, RemoveFromRentables);
			ctx.events.RemoveListener(GameEventType.ApartmentMoveOut, AddToRentables);
			ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnConstructionFinish);
			ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnDestroyedByPlayer);
			waitlists.Release();
			waitlists = null;
		}

		private IRandom GetRng()
		{
			return ctx.sim.player.GetRng("apts");
		}

		public ArchetypeDefinition FindArchetype(string name)
		{
			return serv.globals.settings.residents.archetypes.FindOrNull(name);
		}

		public void DoHourlyUpdate()
		{
			waitlists.DoHourlyUpdate();
		}

		/// <summary>
		/// Returns null when the archetype picked for the residence has no definition, or its people
		/// definition has no templates, so callers must handle a missing resident set.
		/// </summary>
		public ResidentSetData MakeResidentSet(Entity residence)
		{
			var typeName = FindAppropriateArchetype(residence);
			var def = FindArchetype(typeName);
			if (def == null) { Logger.Error("Missing archetype with name: " + typeName); return null; }
			return MakeResidentSet(typeName, def, residence);
		}

		/// <summary>
		/// Picks one archetype name at random from the residence's waitlist definition; returns
		/// null if no waitlist matches the residence's tags.
		/// </summary>
		private string FindAppropriateArchetype(Entity residence)
		{
			var waitlistdef = waitlists.FindWaitListForResidence(residence);
			if (waitlistdef == null)
			{
				Logger.Error("Can't find waitlist for " + residence.GetUniqueName());
				return null;
			}
			var archetype = GetRng().PickElement(waitlistdef.archetypes);
			return archetype;
		}

		/// <summary>
		/// Each people definition adds a random count in its inclusive range; the upper bound gets
		/// +1 for the generator. For example, count 1..3 passes Generate(1, 4) and yields 1, 2 or 3
		/// residents, all added to tospawn.
		/// </summary>
		private ResidentSetData MakeResidentSet(string archname, ArchetypeDefinition def, Entity residence)
		{
			var output = new ResidentSetData();
			output.archetype = archname;
			output.peeps = new List<ResidentData>();
			foreach (var ppl in def.people)
			{
				int min = ppl.count.from;
				int max = ppl.count.to + 1;
				int num = residence.data.ident.rng.Generate(min, max);
				for (int i = 0; i < num; i++)
				{
					var resident = MakeResident(archname, ppl, residence);
					if (resident == null) return null;
					output.peeps.Add(resident);
				}
				output.tospawn += num;
			}
			return output;
		}

		/// <summary>
		/// Uses the residence's own rng rather than the player rng, so a resident's make-up follows
		/// the residence identity.
		/// </summary>
		private ResidentData MakeResident(string archname, PeopleDefinition ppl, Entity residence)
		{
			var rng = residence.data.ident.rng;
			var list = ppl.templategroups.GetCachedTemplates();
			if (list == null) { Logger.Error("No cached templates for ppl def " + archname); return null; }
			// These errors are logged and no resident is made.
			if (list.Count == 0) { Logger.Error("Found zero templates for ppl def " + archname); return null; }
            var template = rng.PickElement(list);
			var data = new ResidentData();
			data.tmpl = template.ident.template;
			data.id = 0;
			// Gender U in the definition means a random gender; any other value is copied as is.
			data.gender = (ppl.gender == Gender.U ? PeepData.MakeRandomGender(rng) : ppl.gender);
			data.adult = ppl.adult;
			return data;
		}

		private void RemoveFromRentables(GameEvent gev)
		{
			var e = ctx.entityman.Find(gev.eid);
			if (e != null) waitlists.OnForRentStatusUpdated(e, false);
			else Logger.Error("Failed to process apartment move in for null entity, id = " + gev.eid);
		}

		private void AddToRentables(GameEvent gev)
		{
			var e = ctx.entityman.Find(gev.eid);
			if (e != null) waitlists.OnForRentStatusUpdated(e, true);
		}

		private void OnConstructionFinish(GameEvent gev)
		{
			var e = ctx.entityman.Find(gev.eid);
			if (e != null && e.components.residence != null)
			{
				if (e.components.residence.CanMoveInNow())
				{
					waitlists.OnForRentStatusUpdated(e, true);
				}
			}
		}

		/// <summary>
		/// Runs for any destroyed entity id, not just residences; OnRemoved is a no-op for ids not
		/// in any for-rent set.
		/// </summary>
		private void OnDestroyedByPlayer(GameEvent gev)
		{
            // residences may move themselves out at any time given gc.
            // we don't always get a move out event before destruction.
            // we only know it's a residence that was destroyed.
            // so we fake it, and clean up any destroyed residences, using this.
            if (gev.eid != 0) waitlists.OnRemoved(gev.eid);
		}

		public void OnBeforeSave()
		{
		}

		/// <summary>
		/// The for-rent cache is not saved, only the waiting counts, so it must be rebuilt from
		/// live entities after every load.
		/// </summary>
		public void OnAfterLoad()
		{
			//rebuild the cache of residences that can take a new resident
			waitlists.RefreshForRentCache();
		}

		public Hashtable Save()
		{
			var output = new Hashtable();
			output.Add("waitlistdata", serv.serializer.Serialize(waitlists.data));
			return output;
		}

		public void Load(Hashtable data)
		{
			// Replaces the data object built in Initialize, so waitlists absent from the save lose
			// their entries; GetOrMakeEntry recreates them lazily.
			SaveLoadUtils.DeserializeSingleKey<WaitListData>(data, "waitlistdata", wld => waitlists.data = wld);
		}
	}

	public class WaitListData
	{
		public Dictionary<string, WaitListEntry> waiting = new Dictionary<string, WaitListEntry>();

		/// <summary>
		/// Creates and stores an empty entry on first lookup, so callers never get null.
		/// </summary>
		public WaitListEntry GetOrMakeEntry(WaitListDefinition def)
		{
			var entry = waiting.FindOrNull(def.name);
			if (entry == null)
			{
				entry = new WaitListEntry();
				waiting[def.name] = entry;
			}
			return entry;
		}
	}

	public class WaitListEntry
	{
		public int waitingcount;
	}

	/// <summary>
	/// Tracks where applicants are applying, etc.
	/// </summary>
	public class WaitListManager
	{
		/// <summary>
		/// Which residences are waiting for all waitlist types - speeds up finding one.
		/// </summary>
		private Dictionary<WaitListDefinition, HashSet<int>> _forrent;
		/// <summary>
		/// Keyed by waitlist name so it can be serialized; the for-rent cache is keyed by
		/// definition object and is not saved.
		/// </summary>
		public WaitListData data;

		public static ResidentsSettings settings { get { return serv.globals.settings.residents; } }

		public void Initialize(ApartmentManager manager)
		{
			_forrent = new Dictionary<WaitListDefinition, HashSet<int>>();
			data = new WaitListData();
			foreach (var wld in settings.waitlists)
			{
				_forrent.Add(wld, new HashSet<int>());
				data.waiting.Add(wld.name, new WaitListEntry());
			}
		}

		public void Release()
		{
			DictionaryUtil.Clear(_forrent);
			_forrent = null;
			data = null;
		}

		/// <summary>
		/// Shared scratch list so PickElement can index the HashSet; it is cleared right after each
		/// use and must not be held across calls.
		/// </summary>
		private static List<int> tmp_ids = new List<int>(64);
		private IRandom GetRng()
		{
			return ctx.sim.player.GetRng("waitlist");
		}

		/// <summary>
		/// Applicants are added first so an applicant arriving this hour can move in during the
		/// same update; at most one move-in per waitlist per hour.
		/// </summary>
		internal void DoHourlyUpdate()
		{
            //ok, lots of dictionary iteration (performance warning)
            //we need to:
            //update the list by applying applicants to the waitlist
            //take any availability that's there, and actually move them in

            foreach (var kvp in data.waiting)
            {
                TryAddApplicantToWaitlist(kvp.Key, kvp.Value);
            }

            foreach (var kvp in _forrent)
            {
                var def = kvp.Key;
                var up_for_rent_ids = kvp.Value;
                //is there anyone who could be moving in?
                if (up_for_rent_ids.Count > 0)
                {
                    var waitlist = data.GetOrMakeEntry(def);
                    //anyone waiting?
                    if (waitlist.waitingcount > 0)
                    {
                        //move in by setting off the move in event (e.g. actual move in will either spawn immediately or defer)
                        var success = TryMoveIn(up_for_rent_ids);
                        if (success)
                        {
                            waitlist.waitingcount--;
                        }
                    }
                }
            }
		}

		internal WaitListDefinition FindWaitListForResidence(Entity entity)
		{
			return settings.FindWaitlistByTags(entity);
		}

		/// <summary>
		/// No new applicant once the count reaches maxwaiting; otherwise one arrives with
		/// probability hourlyprob, or always while the instant-build cheat is on.
		/// </summary>
		private void TryAddApplicantToWaitlist(string name, WaitListEntry waitlist)
		{
			var def = settings.FindWaitlistByName(name);
			if (def == null) { Logger.Warning("Can't find waitlist named " + name); return;  }
			var max = (int)def.maxwaiting.Evaluate();
			//not too high, already?
			if (waitlist.waitingcount < max)
			{
				var rand = GetRng().GenerateFloat();
				var prob  = def.hourlyprob.Evaluate();
				//based on hourly probability, does a new applicant show up?
				if ((rand < prob) || (serv.globals.settings.cheats.forceinstantbuild))
				{
					waitlist.waitingcount++;
				}
			}
		}

        /// <summary>
        /// Residences matching no waitlist are ignored silently; a matching definition missing from
        /// the cache is logged as an error.
        /// </summary>
        internal void OnForRentStatusUpdated(Entity e, bool addforrent)
        {
            var def = settings.FindWaitlistByTags(e);
            if (def == null) return; //does not accept any type of applicant
            var who = _forrent.FindOrNull(def);
            if (who == null) //assert
            {
                Logger.Error("Residence is missing a valid waitlist definition: " + e.GetUniqueName());
                return;
            }
            else
            {
                if (addforrent) who.Add(e.id);
                else who.Remove(e.id);
            }
        }

        /// <summary>
        /// Handle a residence getting destroyed, which doesn't trigger a move out event. This will only remove,
        /// if the residence was in the set at all.
        /// </summary>
        /// <param name="id"></param>
        internal void OnRemoved(int id)
        {
            foreach (var kvp in _forrent) kvp.Value.Remove(id);
        }

		/// <summary>
		/// Any chosen id that fails is dropped from the set so it is not picked again; a missing
		/// entity returns false but stays in the set.
		/// </summary>
		private bool TryMoveIn(HashSet<int> ids)
		{
			tmp_ids.AddRange(ids);
			var id = GetRng().PickElement(tmp_ids);
			tmp_ids.Clear();
			var residence = ctx.entityman.Find(id);
			if (residence == null) return false;  //missing desired residence
			if (residence.components.residence == null)
			{
				ids.Remove(id); //no longer a residence, remove it from the set (e.g. just in case it got left in set)
				return false;
			}
			if (!residence.components.residence.DoMoveIn()) //for people to be available, residence status has to be resident
			{
				ids.Remove(id); //contains bad data, remove it from the set (e.g. just in case it got left in set)
				return false;
			}
			ids.Remove(id); //e.g. in rare case move in succeeded but left it in the set
			return true;
		}

		/// <summary>
		/// Adds to existing sets without clearing them first; HashSet ignores duplicates of ids
		/// already present.
		/// </summary>
		internal void RefreshForRentCache()
		{
			foreach (var e in ctx.entityman.GetAllEntities())
			{
				if (e.components.residence != null && e.components.residence.CanMoveInNow())
				{
					//look for a waitlist def
					var def = settings.FindWaitlistByTags(e);
					var who = _forrent.FindOrNull(def);
					if (who != null) who.Add(e.id);
					else Logger.Error("Residence is missing a waitlist definition: " + e.GetUniqueName());
				}
			}
		}
	}
}
