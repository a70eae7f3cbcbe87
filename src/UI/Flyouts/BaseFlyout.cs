/*
 * Moves a pooled on-screen element from a world position along a delta over a set duration. Start
 * must run before Update, and a subclass must supply go. Each Update advances progress p, places
 * the element at start plus p times delta in world space, and converts that point to screen
 * coordinates.
 */
using TMPro;
using UnityEngine;
using MideTra.Utils;
using Game.Util;
using Game.Session.Board;

namespace Game.UI.Flyouts
{
    public class BaseFlyout : IObjectPoolElement
    {
        internal UIPrefab type;
        internal GameObject go;
        internal Vector2 start;
        internal Vector2 delta;
        internal float duration;
        /// <summary>
        /// Progress runs from 0 to 1; IsExpired becomes true at 1.
        /// </summary>
        internal float p;

        public virtual void Reset() { }
        public virtual void InitializeGameObject() { }
        public virtual void ReleaseGameObject() { }

        public float GetProgress()
        {
            return this.p;
        }

        public bool IsExpired
        {
            get
            {
                return this.p >= 1.0f;
            }
        }

        public void Start(WorldPos pos, float seconds, float dy)
        {
            Start(pos, seconds, new Vector2(0, dy));
        }
        /// <summary>
        /// The world position is reduced to x and y, and p is reset so a pooled flyout can be
        /// reused.
        /// </summary>
        public void Start(WorldPos pos, float seconds, Vector2 delta)
        {
            this.start = new Vector2(pos.x, pos.y);
            this.delta = delta;
            this.duration = seconds;
            this.p = 0.0f;
        }

        public virtual void Update(float dt)
        {
            float dp;
            // A duration of zero or less jumps progress straight to 1, so the flyout expires on
            // its first update.
            if (duration > 0.0f)
            {
                dp = dt / duration;
                // For example, with a duration of 2 seconds and dt of 0.5, p grows by 0.25 and
                // stays clamped at 1.
                p = MathUtil.Clamp(p + dp, 0.0f, 1.0f);
            }
            else
            {
                p = 1.0f;
            }

            // With delta (0, 1) and p 0.25, the point sits 0.25 world units above start.
            Vector3 pos = new Vector3(start.x + p * delta.x, start.y + p * delta.y);
            Vector3 spos = Game.serv.camera.main.WorldToScreenPoint(pos);
            // Depth is zeroed so only the screen x and y position the UI element.
            spos.z = 0;

            this.go.transform.position = spos;
        }
    }
}
