/*
 * Holds a session count and an eight-character id cut from a new GUID.
 */
using System;

namespace Game.Services.Filesystem
{
    public class UserStats
    {
        public int session;
        public string uuid = System.Guid.NewGuid().ToString().Substring(0, 8);
    }
}
