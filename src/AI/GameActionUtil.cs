using System.Collections.Generic;
using MideTra.AI;
using Game.Util;

namespace Game.AI {

    public static class GameActionUtil
    {
        /// <summary>
        /// Null in gives null out; otherwise a new list of clones, so configured action lists can
        /// be reused.
        /// </summary>
        public static List<Action> CloneActions(List<GameAction> list)
        {
            return list == null ? null : ListUtil.SelectIntoNewList<GameAction, Action>(list, (action) => action.Clone());
        }
    }
}
