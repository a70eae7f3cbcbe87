/*
 * Chooses which platforms a log call applies to: SteamOnly, any logging, or all platforms.
 */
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
