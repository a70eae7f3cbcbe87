/*
 * Identifies a mod by its id, which is the name of its folder; two ids with the same text are
 * equal.
 */
using System;

namespace Game.Services
{
    public struct ModID : IEquatable<ModID>
    {
        public string id;

        public ModID(string id)
        {
            this.id = id;
        }

        public bool Equals(ModID other)
        {
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is ModID other && Equals(other);
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }
}
