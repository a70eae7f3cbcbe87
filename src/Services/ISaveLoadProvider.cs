/*
 * Writes its state into a Hashtable and later reads the same Hashtable shape back.
 */
using System.Collections;

namespace Game.Services
{
    public interface ISaveLoadProvider
    {
        Hashtable Save();
        void Load(Hashtable data);
    }
}
