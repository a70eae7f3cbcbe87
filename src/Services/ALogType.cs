/*
 * Chooses which platforms a log call applies to: SteamOnly, any logging, or all platforms.
 */
using Assets.Code.Database;
using Assets.Code.Exception;
using Assets.Code.Launch;
using Assets.Code.Serializer;
using Code.Core.Platform;
using Game.Session.Boards;
using UnityEngine;

namespace Game.Services
{
    public enum ALogType
    {
        SteamOnly,
        AnyLogging,
        AllPlatforms
    }
}
