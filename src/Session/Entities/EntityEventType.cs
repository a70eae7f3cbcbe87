using UnityEngine;
using Norvetro;
using Game.Session.Assets;
using Game.Session.Assets.Peepos;
using Game.Services.Session;
using Game.Session.Board.Filters;
using Game.Session.Boards.Powers;
using Game.Session.Board;

namespace Game.Session.Entities
{
    /// <summary>
    /// Reports whether an entity was enabled or disabled. EntityEnabled is 0 and EntityDisabled is
    /// 1.
    /// </summary>
    public enum EntityEventType
    {
        EntityEnabled,
        EntityDisabled
    }
}
