/*
 * Gives a sub-manager its owning manager of type M on Initialize, and has it let go on Release.
 */
using Game.Session.Board;
using Game.Services;
using UnityEngine;

namespace Game.Session
{
    public interface SubManager<M>
    {
        void Initialize(M manager);
        void Release();
    }
}
