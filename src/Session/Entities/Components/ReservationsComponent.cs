using Game.Components;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using MideTra.Math;
using System.Collections.Generic;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Reserves units used by self-anchored peeps. We assume this entity has a fixed number of anchor
    /// points (to be declared in the blueprint) and managed transient reservation state for them.
    /// 
    /// This solves the common game design problem of having units that are busy/tied up by specific peeps,
    /// including situations where peeps can juggle between many such reserved objects. The sim can take advantage
    /// of this to pass the information through, similar to how the GetGoods and GetJobs peep reservations work.
    /// </summary>
    public class ReservationsComponent : BaseComponent
    {
        public ReservationsConfig config { get { return _baseConfig as ReservationsConfig; } }

        public const int MAX_RESERVATIONS = 8;

        public struct AnchorReservation
        {
            public int peepid;
            public float expiration;

            public static AnchorReservation Make(int peepid, float expiration)
            {
                return new AnchorReservation() { peepid = peepid, expiration = expiration };
            }

            /// <summary>
            /// Peep id 0 marks a free slot, so a peep with id 0 cannot be told apart from an empty
            /// one.
            /// </summary>
            public static AnchorReservation EMPTY = Make(0, 0);
        }

        /// <summary>
        /// Slot index matches the index in the active layout's anchor list, capped at
        /// MAX_RESERVATIONS.
        /// </summary>
        private AnchorReservation[] _reservations = new AnchorReservation[MAX_RESERVATIONS];

        private bool TryClaimAnchor(int anchoridx, int peepid, float hours, float now)
        {
            AnchorReservation res = _reservations[anchoridx];
            // The same peep may reclaim its own slot, which renews the expiration.
            bool taken = res.peepid != AnchorReservation.EMPTY.peepid && res.peepid != peepid;
            // Expired claims by other peeps are released lazily here instead of on a timer.
            if (taken && now >= res.expiration)
            {
                _reservations[anchoridx] = AnchorReservation.EMPTY;
                taken = false;
            }
            if (taken)
            {
                // can't use this slot because it's already taken.
                return false;
            }
            // Hours are converted to sim seconds, matching the clock used for now.
            float expiration = now + hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
            _reservations[anchoridx] = AnchorReservation.Make(peepid, expiration);
            return true;
        }

        private int FindAnchorIndexIfClaimedAndNotExpired(int peepid, float now)
        {
            for (int i = 0, ct = _reservations.Length; i < ct; ++i)
            {
                // Expired claims are ignored but stay in the slot until reclaimed or unclaimed.
                if (_reservations[i].peepid == peepid)
                {
                    if (now < _reservations[i].expiration)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public AnchorReservedDef? FindClaimedAnchorOrNull(Entity peep)
        {
            int idx = FindAnchorIndexIfClaimedAndNotExpired(peep.id, Game.ctx.clock.elapsedSimSeconds);
            if (idx < 0)
            {
                return null;
            }

            List<AnchorReservedDef> list = FindAnchorListOrNull();
            // The layout may have changed since the claim, so an index past the current list
            // yields null.
            if (list == null || idx >= list.Count)
            {
                return null;
            }

            return list[idx];
        }

        private List<AnchorReservedDef> FindAnchorListOrNull()
        {
            LayoutDefinition layout = LayoutUtils.FindUnitActiveLayout(_entity);
            if (layout == null)
            {
                return null;
            }

            // Resident anchors take priority; patron anchors are used only when the layout has no
            // resident list.
            List<AnchorReservedDef> list = layout.residentanchors ?? layout.patronanchors;
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Lists longer than the reservation array are rejected outright rather than partly
            // used.
            if (list.Count > MAX_RESERVATIONS)
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Try to claim an anchor that has the right sleep/awake attributes, and is also
        /// valid for this peep's list of adult/child exclusions.
        /// </summary>
        public bool TryClaimAnchor(Entity peep, float hours, bool sleep)
        {
            List<AnchorReservedDef> list = FindAnchorListOrNull();
            if (list == null)
            {
                return false;
            }

            float now = Game.ctx.clock.elapsedSimSeconds;
            int peepid = peep.id;
            bool adult = !peep.config.peep.child;

            // Find a random place in the array to start looking
            int rotationstart = peep.data.ident.rng.Generate(0, list.Count);

            for (int i = rotationstart, end = rotationstart + list.Count; i < end; ++i)
            {
                int idx = i % list.Count;
                AnchorReservedDef adef = list[idx];
                if (adef.sleep != sleep)
                {
                    // Anchors are either sleep (beds) or awake
                    continue;
                }
                // True means the anchor excludes this peep, despite the variable name.
                bool adultAllowed = adef.adultonly && !adult || adef.childonly && adult;
                if (adultAllowed)
                {
                    // Child/adult only
                    continue;
                }
                if (TryClaimAnchor(idx, peepid, hours, now))
                {
                    return true;
                }
            }
            return false;
        }

        public void UnclaimAnchor(Entity peep)
        {
            // Clears every slot held by the peep, including expired ones.
            for (int i = 0, ct = _reservations.Length; i < ct; ++i)
            {
                if (_reservations[i].peepid == peep.id)
                {
                    _reservations[i] = AnchorReservation.EMPTY;
                }
            }
        }
    }
}
