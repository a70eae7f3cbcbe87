/*
 * A stack of GSBase screens also relays session lifecycle events to registered listeners.
 * Initialize must create the listener list before OnSessionChange is called; Release clears the
 * listeners and leaves the screen stack as it is.
 */
using UnityEngine;

using Game.Services.Filesystem;
using Game.Screens;
using Game.Services.Screens;
using MideTra.Collections;
using MideTra.Util;

namespace Game.Services.Screens
{
    /// <summary>
    /// Handles list of screen instances. This is basically the same as a UX "module manager."
    /// </summary>
    public class GameScreenService : SmartStack<GSBase>, MideTra.Services.IService
    {
        public enum SessionEvent
        {
            ContextManagersInitStarting,
            ContextManagersInitCompleted,
            ContextManagersReleaseStarting,
            ContextManagersReleaseCompleted,
            // Sent once a session has started or finished loading its save.
            Loaded = ContextManagersInitCompleted,
        };

        /// <summary>
        /// The events pair a starting and a completed signal around setting up and releasing
        /// context managers.
        /// </summary>
        public Listeners<SessionEvent> OnSessionEvent;

        public void Initialize()
        {
            OnSessionEvent = new Listeners<SessionEvent>();
        }

        public void Release()
        {
            if (Count > 0) 
            {
            }
            OnSessionEvent.Clear();
        }

        public void OnSessionChange(SessionEvent evt)
        {
            // Every registered listener receives evt.
            OnSessionEvent.Invoke(evt);
        }
    }
}
