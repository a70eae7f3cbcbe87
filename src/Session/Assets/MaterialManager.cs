/*
 * Data types for sprite atlases and the playback state of one animated sprite. AnimationState
 * links an Atlas, the AnimationEntry being played and the SpriteDefinition holding that
 * animation's frames. It counts down time to step frames and can start at a random frame and
 * timing. The frame size properties treat a sprite's frame rectangle as all animation frames laid
 * side by side horizontally and divided by the atlas scale. MaterialNameComparer compares
 * MaterialName keys by equality and by their integer value.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Material;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;
using UnityEngine.Rendering;
using MideTra.Utils;
using MideTra.Math;

namespace Game.Session.Assets
{
    /// <summary>
    /// Contains metadata about a single animation within a sprite atlas.
    /// </summary>
    public class ResourceConfig
    {
        public const int NOT_RANDOMIZED = 0;

        public string material;
        public string atlasjson;
        public int zrandgroup;
        public int scale = 1;
        public global::Game.Services.Platform.PackID pack;

        public ResourceConfig()
        {
        }
    }

    /// <summary>
    /// Inside this namespace, Bounds means this class and not UnityEngine.Bounds.
    /// </summary>
    public class Bounds
    {
        public float x;
        public float y;
        public float w;
        public float h;

        public Bounds()
        {
        }
    }

    public class SpriteDefinition
    {
        public bool rotated;
        public bool trimmed;
        public Bounds frame = new Bounds();
        public Bounds spriteSourceSize = new Bounds();
        public Bounds sourceSize = new Bounds();
        public Vector2 pivot = new Vector2();

        public SpriteDefinition()
        {
        }
    }

    public class Atlas
    {
        public Dictionary<string, SpriteDefinition> frames;
        public int zrandgroup;
        public int scale = 1;
        public Hashtable meta;

        public Atlas()
        {
        }
    }

    /// <summary>
    /// This private class contains a snapshot of the current animation state, and cached references to various
    /// elements within that state.
    /// </summary>
    public class AnimationState : IObjectPoolElement
    {
        public Renderer renderer;
        public MeshFilter mf;
        public Atlas atlas;
        public AnimationEntry anim;
        public SpriteDefinition spritedef;
        public int frame;
        /// <summary>
        /// Seconds left until the next frame step. It can be infinite, which stops playback, and it
        /// is reset to 0 by SetState.
        /// </summary>
        private float dtleft;

        public AnimationState()
        {
        }

        public void SetCaches(Renderer renderer, MeshFilter mf)
        {
            this.renderer = renderer;
            this.mf = mf;
        }

        /// <summary>
        /// Switching animation always restarts at frame 0 with no time left, so the next
        /// AdvanceFrame call steps at once.
        /// </summary>
        public void SetState(Atlas atlas, AnimationEntry anim, SpriteDefinition spritedef)
        {
            this.atlas = atlas;
            this.anim = anim;
            this.spritedef = spritedef;
            frame = 0;
            dtleft = 0;
        }

        /// <summary>
        /// Clears every reference so a pooled instance holds no renderer, mesh or atlas while it is
        /// idle.
        /// </summary>
        public void Reset()
        {
            SetCaches(null, null);
            SetState(null, null, null);
        }

        public bool isValid
        {
            get { return anim != null && atlas != null && spritedef != null; }
        }

        /// <summary>
        /// For frame.w 256, 4 frames and atlas scale 2, the raw width is 64 and the scaled width is
        /// 32; height is divided only by scale, since frames are laid out horizontally. These
        /// properties need isValid to be true.
        /// </summary>
        public float scaledframew
        {
            get { return spritedef.frame.w / (atlas.scale * anim.framecount); }
        }

        public float scaledframeh
        {
            get { return spritedef.frame.h / atlas.scale; }
        }

        public float rawframew
        {
            get { return spritedef.frame.w / anim.framecount; }
        }

        public float rawframeh
        {
            get { return spritedef.frame.h; }
        }

        /// <summary>
        /// Copies only the playback position, so a state with a different animation can carry on at
        /// the same frame and timing.
        /// </summary>
        public void CopyFrameState(AnimationState other)
        {
            this.frame = other.frame;
            this.dtleft = other.dtleft;
        }

        /// <returns>true if frame changed</returns>
        public bool AdvanceFrame(float deltaSimSeconds)
        {
            dtleft -= deltaSimSeconds;
            if (dtleft > 0)
            {
                return false;
            }

            // With fps 0, time left becomes infinite, so later calls always return false and the
            // frame stays where it is.
            if (anim.fps == 0)
            {
                // do not loop, ever.
                dtleft = float.PositiveInfinity;
            }
            else
            {
                // Adds one frame period to the deficit and clamps it at zero, so at most one frame
                // advances per call. At fps 10, dtleft 0.02 and a delta of 0.05 gives 0.07 and one
                // step; a delta of 0.5 gives -0.38, which is clamped to 0, and the next call steps
                // again.
                dtleft += 1f / anim.fps;
                dtleft = dtleft > 0 ? dtleft : 0;
                IncrementFrame();
            }

            return true;
        }

        private void IncrementFrame()
        {
            int framecount = anim.framecount;
            ++frame;
            // Wraps past the end back to frame 0; for 4 frames, 3 becomes 4 and then 0. A frame
            // set below zero counts up, and if it is still negative it jumps to the last frame, so
            // -5 becomes 3.
            if (frame >= framecount || frame >= int.MaxValue)
            {
                // We do this funny check because we want to allow setting negative frames and positive frames.
                frame = 0;
            }
            else if (frame < 0)
            {
                frame = framecount - 1;
            }
        }

        /// <summary>
        /// Start at random frame, with a constant time left until increment. This is appropriate for one-shot animations.
        /// </summary>
        public void RandomizeFrame(Xorshift rng)
        {
            int lastframe_inclusive = anim.framecount - 1;
            const int firstframe_inclusive = 0;
            // Animations with zero or one frame always start at frame 0. Otherwise the upper bound
            // passed is lastframe_inclusive + 1, which equals framecount.
            if (lastframe_inclusive <= firstframe_inclusive)
            {
                frame = firstframe_inclusive;
            }
            else
            {
                frame = rng.Generate(firstframe_inclusive, lastframe_inclusive + 1);
            }
        }

        /// <summary>
        /// This randomly selects the current frame, and the amount of time before moving to the next frame.
        /// Appropriate for animations that are not inherently one-shot.
        /// </summary>
        public void RandomizeFrameAndTimeLeft(Xorshift rng)
        {
            RandomizeFrame(rng);
            float maxframetime = 1;
            // Time left is drawn between 0 and one frame period, so that many instances do not
            // step together. At fps 8 this is up to 0.125 seconds; single-frame or fps-0
            // animations use a range of 1 second.
            if (anim != null && anim.framecount > 1 && anim.fps > 0)
            {
                maxframetime = 1f / anim.fps;
            }

            dtleft = rng.Generate(0, maxframetime);
        }
    }

    public class MaterialNameComparer : IEqualityComparer<MaterialName>
    {
        public MaterialNameComparer()
        {

        }

        public bool Equals(MaterialName x, MaterialName y)
        {
            return x == y;
        }

        public int GetHashCode(MaterialName obj)
        {
            // The hash is the integer value of the MaterialName itself, so equal names always hash
            // the same.
            return (int)obj;
        }
    }
}
