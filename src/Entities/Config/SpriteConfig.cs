using System;
using System.Collections.Generic;
using Game.Session.Entities.Config;
using Game.Components;
using Game.Session.Assets;
using MideTra;
using MideTra.Math;
using MideTra.Utils;
using Game.Util;

namespace Game.Entities.Config
{
	public class SpriteConfig : BaseConfig {
		public MaterialName atlas;
		public bool centerx = false;
		public Dictionary<string, List<AnimationEntry>> animations;
		public List<string> layouts;
		public ColorRanges colors = null;
		public BordersType borders;
		public BorderCustomDefinition bordersize = null;

		public class BorderCustomDefinition {
			public float dx = 0;
			public float dy = 0;
			public float w = 0;
			public float h = 0;
		}

		public bool hasanimations { get { return animations != null; } }
		public bool haslayouts { get { return layouts != null; } }
		public override Type GetComponentType() {
			return typeof(SpriteComponent);
		}

		public List<AnimationEntry> FindAllAnimationEntries(string name) {
			return animations.FindOrWarn(name, "Can't find animation named");
		}

		public bool HasAnimationEntryNamed(string name) {
			return animations.ContainsKey(name);
		}

		static Random rng = new Random();
		public delegate AnimationEntry SpritePicker(List<AnimationEntry> list);
		/// <summary>
		/// Finds a random AnimationEntry with the specified name
		/// </summary>
		/// <returns>The animation entry, or null if none exists with that name</returns>
		/// <param name="name">The name of the category, probably from the anims list</param>
		/// <param name="picker">An optional delegate that returns a random animationEntry from the given list</param>
		public AnimationEntry FindRandomAnimationEntry(string name,SpritePicker picker = null) {
			// A missing name logs a warning and yields null, while FindAllAnimationEntries leaves
			// the miss to FindOrWarn.
			var entries = animations.FindOrNull(name);
			if(entries == null) {
                Logger.Warning("Can't find animation named " + name);
				return null;
			}
			// A single entry is returned without calling the picker or touching the rng.
			if(entries.Count == 1)
				return entries[0];
			if(picker != null)
				return picker(entries);
			// Two or more entries with no picker are chosen uniformly by the shared static rng, so
			// the pick is not reproducible per entity.
			return entries[rng.Next(entries.Count)];//do it inline because its probably faster
		}
    }

	/// <summary>
	/// Ranges for colors for doing subtle texture randomization via a tint
	/// </summary>
	public class ColorRanges {
		public int section = 0;
		public RandomRange r = new RandomRange(0,255);
		public RandomRange g = new RandomRange(0,255);
		public RandomRange b = new RandomRange(0,255);
	}


	/// <summary>
	/// Compares layers by value and hashes by their integer value, so the depth lookup never needs
	/// the default enum comparer.
	/// </summary>
	public class AnimationLayerComparer:IEqualityComparer<AnimationLayer> {
		public bool Equals(AnimationLayer lhs, AnimationLayer rhs) {
			return lhs == rhs;
		}

		public int GetHashCode(AnimationLayer layer) {
			return (int)layer;
		}
	}
	public class AnimationEntry {
		/// <summary>
		/// For anything constant and not per-entity, a dictionary of conventient depth lookups by AnimationLayer
		/// </summary>
		public static readonly Dictionary<AnimationLayer,float> depths = new Dictionary<AnimationLayer, float>(new AnimationLayerComparer()) {
			{AnimationLayer.BackdropFar,500},
			{AnimationLayer.BackdropClouds,499},

			{AnimationLayer.BackdropBedrock,111},
			{AnimationLayer.BackdropGround,110},
			{AnimationLayer.BackdropRocks,109},
			{AnimationLayer.BackdropPipe,108},

			{AnimationLayer.RightEndcap,105},

			{AnimationLayer.LotOverlay,100},

			{AnimationLayer.EmptyFloor,90},

			{AnimationLayer.LeftEndcap,70},

			{AnimationLayer.Wallpaper,50},

			{AnimationLayer.Grime, 45},
			{AnimationLayer.Worker, 40},
			{AnimationLayer.Deco,30},
			{AnimationLayer.Walker,20},
			{AnimationLayer.Foreground,10},
			{AnimationLayer.Border,7},

			{AnimationLayer.GridOverlay,0},

			{AnimationLayer.FrontCloset,-50},
			{AnimationLayer.Pipes,-50},

			{AnimationLayer.Cursor,-100}
		};
		public AnimationLayer layer = AnimationLayer.Wallpaper;
		public MaterialName atlas;
		public string img;
		public string mask = null;
		public int framecount = 1;
		/// <summary>
		/// 32767 or more means the animation plays forever, as checked by IsPlayingForever.
		/// </summary>
		public float playhours = 32767f;
		public float dx = 0;
		public float dy = 0;
		public float fps = 0;
		public bool hflip = false;
		public bool emissive = false;
		public static float FindDepth(AnimationLayer layer) {
			return depths[layer];
		}
		/// <summary>
		/// The depth is cached on the first read, so changing layer afterwards does not change
		/// layerdepth.
		/// </summary>
		float _cachedLayer=0;
		bool _hasCached = false;
		public float layerdepth {
			get {
				if(!_hasCached) {
					// Throws KeyNotFoundException for a layer with no entry in depths.
					_cachedLayer = depths[layer];
					_hasCached = true;
				}
				return _cachedLayer;
			}
		}
		public bool IsPlayingForever { get { return playhours >= 32767f; } }
		public MaterialName FindAtlasName(SpriteConfig config) {
			// An entry's own atlas wins, and NONE falls back to the sprite config's atlas.
			bool localAtlasPresent = (atlas != MaterialName.NONE);
			MaterialName result = localAtlasPresent?this.atlas:config.atlas;
			return result;

		}
    }
}
