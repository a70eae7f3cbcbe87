using System.Collections.Generic;
using UnityEngine;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using MideTra.Math;
using MideTra.AI;

namespace Game.AI.Actions
{
    /// <summary>
    /// Turns a target position or target entity into a path search, then swaps itself for the walk,
    /// lift, stairs and residential steps that the search result yields.
    /// </summary>
    public class ActionNavigate : GameAction
    {
        private const int MAX_STAIRS = 5;
        private const int MAX_ESCALATORS = 7;
        private const float TOO_MUCH_WALKING_VALENCE = -0.1f;

        /// <summary>
        /// Pending until the asynchronous search callback sets Success or Failure, and OnUpdate
        /// stops the action on that result.
        /// </summary>
        private enum Outcome { Pending, Success, Failure }

        private GridCell _target;
        private GridPosF _targetpos;
        private int _totalstairs;
        private int _totalescalators;
        private Outcome _done = Outcome.Pending;

        public bool delivery;

        public ActionNavigate() { }

        /// <summary>
        /// Only the delivery flag is copied, so each clone resolves its own target and starts with
        /// zero stair and escalator counts.
        /// </summary>
        public override GameAction Clone()
        {
            ActionNavigate a = new ActionNavigate();
            a.delivery = this.delivery;
            return a;
        }

        internal bool IsDone
        {
            get { return _done != Outcome.Pending; }
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // The search callback may fire before OnStarted on a restart, so an outcome already
            // set ends the action at once.
            if (IsDone)
            {
                Stop(_done == Outcome.Success);
                return;
            }

            // The cart is used only for deliveries by peeps configured with one, and Stop always
            // turns it off again.
            bool usecart = this.delivery && agent.config.peep.hasCart;
            agent.components.peep.SetUsingCart(usecart);

            TryFindTarget();

            if (_target == null)
            {
                Stop(false);
                return;
            }

            // Check if we are already at the target.
            GridPos startpos = agent.data.placement.gridpos;
            // Same cell as the target needs no search and counts as success.
            if (startpos.Equals(_target.pos))
            {
                Stop(true);
                return;
            }

            // The result arrives later through ProcessNavResult, and until then OnUpdate keeps the
            // action pending.
            Game.ctx.board.nav.AddSearch(startpos, _target.pos, context.agent.id, ProcessNavResult);
        }

        public override void Stop(bool success)
        {
            agent.components.peep.SetUsingCart(false);
            base.Stop(success);
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            if (IsDone)
            {
                Stop(_done == Outcome.Success);
                return;
            }
        }

        private void TryFindTarget()
        {
            // The target is resolved once and kept across restarts.
            if (_target != null) return;

            GridPosF? n = null;

            // An explicit target position wins over a target id. With neither set, or an unknown
            // id, the target stays null and the action fails.
            if (context.targetpos != null)
            {
                n = context.targetpos.Value;
            }
            else if (context.targetid != 0)
            {
                Entity n1 = Game.ctx.entityman.Find(context.targetid);
                if (n1 != null)
                {
                    GridPosF gpos = n1.data.placement.gridpos;
                    GridPos size = n1.config.placement.size;
                    // Aims at the middle of the entity's footprint, e.g. a 4x2 unit at (10,3)
                    // gives (12,4).
                    n = gpos.Add(size.Multiply(0.5f));
                }
            }

            if (n != null)
            {
                _targetpos = n.Value;
                _target = Game.ctx.board.grid.FindGridCellOrNull((GridPos)_targetpos);
            }
        }

        private void ProcessNavResult(NavResult result)
        {

            if (result == null || result.status == NavResult.Status.FAILURE)
            {
                ShowFailure();
                _done = Outcome.Failure;
                return;
            }

            // Without a script the success is still recorded, but no movement steps get queued.
            if (this.Script != null)
            {
                Game.ctx.board.debug.ShowPath(result);

                List<Action> actions = MakeNavActions(result);
                (this.Script as GameScript).InterruptWithActions(actions);
            }

            _done = Outcome.Success;
        }

        private void ShowFailure()
        {
            if (Game.serv.tutorial.IsAnyRunning)
            {
                // While in the tutorial do not show this error in dev or live - 
                // in many cases various peeps (homeless, maintenance) may be
                // stuck in consultant rooms but in a way guided by the game. EU-409
                return; 
            }

            // Forward failure case to PeepAgent which will handle details (AGNT-842).
            if (agent != null && agent.components.peep != null)
            {
                agent.components.peep.OnNavigationFail(_target, _targetpos);
            }
        }

        private List<Action> MakeNavActions(NavResult nav)
        {
            List<Action> result = new List<Action>();

            List<SearchLink> path = nav.path;
            // Each Produce method returns the index after the run it consumed, so the loop
            // advances by runs of links rather than by one link at a time.
            for (int i = 0; i < path.Count; )
            {
                int init = i;

                SearchLink link = path[i];

                PathModType path_mod = GetLinkPath(link);
                if (path_mod == PathModType.Elevator
                    || path_mod == PathModType.ElevatorWide)
                {
                    i = ProduceElevatorActions(path_mod, path, i, result);
                }
                else if (path_mod == PathModType.Stairs || path_mod == PathModType.Escalator)
                {
                    i = ProduceStairsOrEscalatorActions(path, i, result); // stairs and escalators share pathmodifier
                }
                else if (path_mod == PathModType.Residential)
                {
                    i = ProduceResidentialActions(path, i, result);
                }
                else
                {
                    i = ProduceWalkActions(path, i, result);
                }

                // A producer that consumed nothing would loop forever, so the loop stops.
                if (i == init) // something went wrong? dont go further
                {
                    break;
                }
            }

            // After the path, a last step walks from the final cell to the exact fractional target
            // position.
            if (path.Count > 0) ProduceFinalWalkAction(path[path.Count - 1], result);

            return result;
        }

        private int ProduceWalkActions(
            List<SearchLink> path, int next, List<Action> actions)
        {

            Queue<PathElement> elems = new Queue<PathElement>();
            PathElement elem = new PathElement();

            // Collects consecutive plain-walk links: no connection, or a connection with no entity
            // or path config at its lower end. It stops at the first lift, stairs or other connection.
            for (; next < path.Count; next++)
            {
                SearchLink link = path[next];
                if (GetLinkPath(link) != PathModType.None) break;

                elem = MakePathElement(link, false);
                elems.Enqueue(elem);
            }

            actions.Add(new ActionFollowPath(elems, PathModType.None, this.delivery));

            return next;
        }

        private void ProduceFinalWalkAction(SearchLink last, List<Action> actions)
        {
            PathElement elem = MakePathElement(last, false);
            elem.x = _targetpos.x;
            elem.y = _targetpos.y;
            elem.speed = SearchLink.DefaultSpeed;

            Queue<PathElement> elems = new Queue<PathElement>();
            elems.Enqueue(elem);

            actions.Add(new ActionFollowPath(elems, PathModType.None, this.delivery));
        }

        /// <summary>
        /// With source true the element uses the link's start cell, otherwise its end cell.
        /// </summary>
        private static PathElement MakePathElement(SearchLink link, bool source)
        {
            GridPos pos = source ? link.source : link.target;

            // Peeps should enter and exit through the center of the cell.
            GridPosF point = new GridPosF(pos.x + 0.5f, pos.y);

            float speed = link.GetSpeed();

            return new PathElement { x = point.x, y = point.y, speed = speed };
        }

        /// <summary>
        /// A link with a connection counts as a plain walk when no entity or path config sits at
        /// its lower end.
        /// </summary>
        private static PathModType GetLinkPath(SearchLink link)
        {
            if (link.conn == null) return PathModType.None;

            Entity e = Game.ctx.board.grid.FindEntityOrNull(link.conn.lower.pos);
            if (e == null) return PathModType.None;

            PathConfig path = e.config.path;
            return path != null ? path.type : PathModType.None;
        }

        private static IRandom s_rng = new Xorshift();

        private int ProduceElevatorActions(
            PathModType elevatorType, List<SearchLink> path, int next, List<Action> actions)
        {
            // Seeds from the agent id and the current action count, so the same peep on the same
            // route gets the same offsets and pauses.
            s_rng.Init(context.agent.components.ident.ConvertIdToHashUInt((uint)actions.Count));
            int init = next;

            PathElement path_start = new PathElement();
            PathElement path_stop = new PathElement();

            SearchLink lastlink = null;
            // A random sideways offset of up to half a cell, so peeps waiting at the same lift
            // don't stack on one spot.
            float moveFromBottom = RandomExtensions.Generate(s_rng, 0f, 0.5f);

            for (; next < path.Count; next++)
            {
                lastlink = path[next];
                PathModType link_path = GetLinkPath(lastlink);

                if (link_path != elevatorType) break;

                if (next == init)
                {
                    path_start = MakePathElement(lastlink, true);
                    path_start.x += moveFromBottom;
                }
            }

            // If we are at the end, then assume last offset remains
            if (next < path.Count)
            {
                path_stop = MakePathElement(lastlink, true);
                path_stop.speed = path_start.speed;
            }
            else
            {
                path_stop = MakePathElement(lastlink, false);
                path_stop.speed =  path_start.speed;
                path_stop.x += moveFromBottom; 
            }

            Queue<PathElement> top = new Queue<PathElement>();
            top.Enqueue(path_start);

            Queue<PathElement> bot = new Queue<PathElement>();
            bot.Enqueue(path_stop);

            // The peep walks to the door, waits, hides and rides, then waits for arrival and
            // reappears. The short random pauses stagger peeps that share a lift.
            PeepAnim animType = delivery ? PeepAnim.PeepDeliverB : PeepAnim.PeepDefault;
            actions.Add(new ActionFollowPath(top, PathModType.None, this.delivery));
            actions.Add(new ActionSetAnimation { name = animType } );
            actions.Add(new ActionWaitForElevator(true));
            actions.Add(new ActionPause(RandomExtensions.Generate(s_rng, 0f, 0.3f)));
            actions.Add(new ActionChangeVisibility(false));
            actions.Add(new ActionPause(1f));
            actions.Add(new ActionFollowPath(bot, elevatorType, this.delivery));
            actions.Add(new ActionWaitForElevator(false));
            actions.Add(new ActionPause(RandomExtensions.Generate(s_rng, 0f, 0.2f)));
            actions.Add(new ActionChangeVisibility(true));

            return next;
        }

        private int ProduceStairsOrEscalatorActions(
            List<SearchLink> path, int next, List<Action> actions)
        {

            Queue<PathElement> elems = new Queue<PathElement>();
            PathElement elem = new PathElement();
            SearchLink firstlink = null;

            for (; next < path.Count; next++)
            {
                SearchLink link = path[next];
                // Records the first link of the run, even one that isn't stairs or escalator, when
                // the run is empty.
                firstlink = firstlink != null ? firstlink : link;

                PathModType path_mod = GetLinkPath(link);
                if (path_mod != PathModType.Stairs && path_mod != PathModType.Escalator) break;

                elem = MakePathElement(link, false);
                elems.Enqueue(elem);
            }

            bool try_up = true;
            bool is_escalator = false;
            int peep_animid = 0;
            if (firstlink != null && firstlink.conn != null)
            {
                peep_animid = firstlink.conn.eid;
            }
            // Relies on firstlink having a connection, which holds when this is entered from a
            // stairs or escalator link.
            Entity e = Game.ctx.entityman.Find(firstlink.conn.eid);
            if (e != null)
            {
                is_escalator = e.config.path.type == PathModType.Escalator;
                // Only stairs count as climbing. An escalator or an entity with no match is
                // treated as an escalator ride.
                try_up = e.config.path.type == PathModType.Stairs;
            }

            if (is_escalator)
            {
                _totalescalators++;
                // Equality means the thought is logged once per navigation, when the count first
                // reaches the limit.
                if (_totalescalators == MAX_ESCALATORS)
                {
                    actions.Add(new ActionLogThought { thought = PeepThought.TooManyEscalators, valence = TOO_MUCH_WALKING_VALENCE });
                }
            }
            else if (try_up)
            {
                _totalstairs++;
                if (_totalstairs == MAX_STAIRS)
                {
                    actions.Add(new ActionLogThought { thought = PeepThought.TooManyStairs, valence = TOO_MUCH_WALKING_VALENCE });
                }
            }

            // Checked before moving, so a broken stairway or escalator can be handled ahead of the
            // ride.
            actions.Add(new ActionCheckBrokenPathElement(peep_animid));
            actions.Add(new ActionFollowPath(elems, try_up ? PathModType.Stairs : PathModType.Escalator, this.delivery));
            return next;
        }

        private int ProduceResidentialActions(
            List<SearchLink> path, int next, List<Action> actions)
        {
            Queue<PathElement> elems = new Queue<PathElement>();
            PathElement elem = new PathElement();
            SearchLink firstlink = null;

            for (; next < path.Count; next++)
            {
                SearchLink link = path[next];
                firstlink = firstlink != null ? firstlink : link;

                PathModType path_mod = GetLinkPath(link);
                if (path_mod != PathModType.Residential) break;

                elem = MakePathElement(link, false);
                elems.Enqueue(elem);
            }

            int peep_animid = (firstlink == null || firstlink.conn == null) ? 0 : firstlink.conn.eid;
            // Relies on firstlink having a connection, which holds when entered from a residential
            // link.
            Entity ent_link = Game.ctx.entityman.Find(firstlink.conn.eid);

            actions.Add(new ActionCheckBrokenPathElement(peep_animid));
            // The peep stays hidden while moving through a residential link.
            actions.Add(new ActionChangeVisibility(false));
            actions.Add(new ActionFollowPath(elems, PathModType.Residential, this.delivery));
            actions.Add(new ActionChangeVisibility(true));

            return next;
        }
    }
}
