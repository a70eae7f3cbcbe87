/*
 * Holds the outcome of a grid path search and the pooled link objects it creates. SearchLink
 * records one step and points back to the step before it. NavResult keeps every link in visited,
 * and GeneratePath follows previous pointers from the last link to build the path from start to
 * end. Reset returns the links to the pool and clears the path, so it must run before the result
 * is reused.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Game.Session.Entities.Config;
using Game.Util;
using MideTra.Utils;

namespace Game.Session.Board {
    public class NavResult {
        public enum Status {
            NOTSTARTED=0,
            SUCCESS=1,
            FAILURE=2
        }
    
        public NavResult.Status status;
        public List<SearchLink> path;
        public List<SearchLink> visited;
    
        /// <summary>
        /// capacity presizes both lists to avoid growth during a search.
        /// </summary>
        public NavResult(int capacity) {
            path = new List<SearchLink>(capacity);
            visited = new List<SearchLink>(capacity);
        }
    
        /// <summary>
        /// Pops from the end and frees only links not yet reset; a link whose source is INVALID_POS
        /// counts as already returned and is not freed twice.
        /// </summary>
        public void Reset(ObjectPool<SearchLink> pool) {
            while (visited.Count > 0) {
                SearchLink s = visited[visited.Count-1];
                if (!s.IsReset) {
                    pool.Free(s);
                }
                visited.RemoveAt(visited.Count-1);
            }
            status = NavResult.Status.NOTSTARTED;
            path.Clear();
        }
    
        /// <summary>
        /// Appends to path, so the path must be empty first. For a chain C to B to A, it adds C, B
        /// and A and then reverses them to A, B, C. A null link sets FAILURE and adds nothing.
        /// </summary>
        public void GeneratePath(SearchLink lastlink) {
            status = (lastlink == null) ? NavResult.Status.FAILURE : NavResult.Status.SUCCESS;
            while (lastlink != null) {
                path.Add(lastlink);
                lastlink = lastlink.previous;
            }
            ListUtil.ReverseInPlace(path);
        }
    
    }

    [DebuggerDisplay("SearchLink: {ToString()}")]
    public class SearchLink : IObjectPoolElement {
        public GridPos source;
        public GridPos target;
        public RangeNode targetnode;
        public RangeConnector conn;
        public SearchLink previous;
        
        public static float DefaultSpeed {
            get { return NavTask.DEFAULT_SPEED; }
        }
        
        /// <summary>
        /// A reset link is marked by its source alone.
        /// </summary>
        public bool IsReset {
            get { return source.Equals(NavTask.INVALID_POS); } 
        }
    
        public void Set(GridPos source, GridPos target, RangeNode targetnode, RangeConnector conn, SearchLink previous) {
            this.source = source;
            this.target = target;
            this.targetnode = targetnode;
            this.conn = conn;
            this.previous = previous;
        }
        
        public void Reset() {
            source = NavTask.INVALID_POS;
            target = NavTask.INVALID_POS;
            targetnode = null;
            conn = null;
            previous = null;
        }

        /// <summary>
        /// Uses the vertical speed of the connector's entity when that entity has a path component;
        /// otherwise, or when there is no connector, it uses the default speed.
        /// </summary>
        public float GetSpeed() {
            if (conn != null) {
                var entity = GetPathingEntityOrNull(conn);
                if (entity != null && entity.components.path != null) {
                    return entity.config.path.vspeed;
                }
            }
            return DefaultSpeed;
        }

        public static Entities.Entity GetPathingEntityOrNull(RangeConnector conn) {
            return Game.ctx.entityman.Find(conn.eid);
        }

        public bool InOpenSet {
            get { return targetnode!=null && targetnode.nav.status == RangeNode.Status.InOpenSet; }
        }
    
        public override string ToString() {
            return "["+source+"=>"+target+"]";
        }
    }
}
