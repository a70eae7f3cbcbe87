using MideTra.AI;
using Game.Session.Entities;
using Game.Session.Board;

namespace Game.AI
{
    /// <summary>
    /// Shared between all actions of one queue; created in GameScriptQueue.Initialize and cleared
    /// in Release.
    /// </summary>
    public class GameActionContext
    {
        public Entity agent;
        public int targetid;
        public GridPosF? targetpos;
        public string onfail;
    }
}
