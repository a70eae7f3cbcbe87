using UnityEngine;
using Game.Session.Assets;
using Game.Services.Settings;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Pairs a notification's game object with its definition.
    /// </summary>
    public struct NotifState
    {
        public GameObject go;
        public NotifDefinition def;
    }
}
