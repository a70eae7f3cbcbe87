/*
 * Data types for sprite atlases and the playback state of one animated sprite. AnimationState
 * links an Atlas, the AnimationEntry being played and the SpriteDefinition holding that
 * animation's frames. It counts down time to step frames and can start at a random frame and
 * timing. The frame size properties treat a sprite's frame rectangle as all animation frames laid
 * side by side horizontally and divided by the atlas scale. MaterialNameComparer compares
 * MaterialName keys by equality and by their integer value. MaterialManager loads the materials
 * and atlases.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;
using UnityEngine.Rendering;
using MideTra.Utils;
using MideTra.Math;
using System;
using Game.Services;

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

	/// <summary>
	/// Loads built-in materials and atlases keyed by MaterialName, and per-mod ones keyed by mod id
	/// then texture name. Entries missing from either table are logged and skipped rather than
	/// stopping the load.
	/// </summary>
	public class MaterialManager : BaseManager
	{
		const string MODS_MATERIAL_PREFAB = "Mods Material";

		Dictionary<MaterialName, Material> _materials;
		Dictionary<MaterialName, Atlas> _atlases;
		Dictionary<string, Dictionary<string, Material>> _modmaterials;
		Dictionary<string, Dictionary<string, Atlas>> _modatlases;

		public ObjectPool<AnimationState> animStates;

		/// <summary>
		/// Each built-in entry pairs a Resources material with an atlas JSON. Scale and zrandgroup
		/// are copied onto the loaded atlas, because the JSON does not carry them.
		/// </summary>
		static Dictionary<MaterialName, ResourceConfig> BUILTIN_ATLASES = new Dictionary<MaterialName, ResourceConfig>(new MaterialNameComparer())
		{
			{ MaterialName.HDCom, 		new ResourceConfig {
				material = "HDComMaterial", 					atlasjson = "HDCom_Config",				scale = 2 }},
			{ MaterialName.HDRes, 		new ResourceConfig { 
				material = "HDResMaterial", 					atlasjson = "HDRes_Config",				scale = 2 }},
			{ MaterialName.HDHotels, 	new ResourceConfig { 
				material = "HDHotelsMaterial", 					atlasjson = "HDHotels_Config",			scale = 2 }},
			{ MaterialName.HDEvents, 	new ResourceConfig { 
				material = "HDEventsMaterial", 					atlasjson = "HDEvents_Config",			scale = 2 }},
			{ MaterialName.HDGrime, 	new ResourceConfig { 
				material = "HDGrimeMaterial", 					atlasjson = "HDGrime_Config",			scale = 2 }},
			{ MaterialName.HDWalls, 	new ResourceConfig { 
				material = "HDWallsMaterial", 					atlasjson = "HDWalls_Config",			scale = 2, zrandgroup = 1 }},
			{ MaterialName.HDDecos, 	new ResourceConfig { 
				material = "HDDecosMaterial", 					atlasjson = "HDDecos_Config",			scale = 2, zrandgroup = 2 }},
			{ MaterialName.HDPeeps, 	new ResourceConfig { 
				material = "HDPeepsMaterial", 					atlasjson = "HDPeeps_Config",			scale = 2, zrandgroup = 1 }},
			{ MaterialName.HDPeepsRes,	new ResourceConfig { 
				material = "HDPeepsResMaterial", 				atlasjson = "HDPeepsRes_Config",		scale = 2, zrandgroup = 2 }},
			{ MaterialName.HDPeepsHotels,new ResourceConfig { 
				material = "HDPeepsHotelsMaterial", 			atlasjson = "HDPeepsHotels_Config",		scale = 2, zrandgroup = 2 }},
			{ MaterialName.HDPeepsHotelsVIP, new ResourceConfig { 
				material = "HDPeepsHotelsVIPMaterial", 			atlasjson = "HDPeepsHotelsVIP_Config",	scale = 2, zrandgroup = 2 }},
			{ MaterialName.HDTwoFloors, new ResourceConfig { 
				material = "HDTwoFloorsMaterial", 				atlasjson = "HDTwoFloors_Config",		scale = 2 }},
			{ MaterialName.HDSeasonal, new ResourceConfig { 
				material = "HDSeasonalMaterial", 				atlasjson = "HDSeasonal_Config",		scale = 2 }},
			{ MaterialName.HDServices, new ResourceConfig { 
				material = "HDServicesMaterial", 				atlasjson = "HDServices_Config",		scale = 2 }},

			{ MaterialName.Backdrop, 	new ResourceConfig { 
				material = "BackdropsMaterial", 				atlasjson = "Backdrops_Config",			scale = 2 }},
			{ MaterialName.BackdropBuildings, 	new ResourceConfig { 
				material = "BackdropBuildingsMaterial", 		atlasjson = "Backdrops_Config",			scale = 2 }},
			{ MaterialName.BackdropBuildingsEP1, 	new ResourceConfig { 
				material = "BackdropBuildingsEP1Material", 		atlasjson = "BackdropsEP1_Config",			scale = 2 }},
			{ MaterialName.BackdropBuildingsCP2, 	new ResourceConfig { 
				material = "BackdropBuildingsCP2Material", 		atlasjson = "BackdropsCP2_Config",			scale = 2 }},
			{ MaterialName.BackdropBuildingsCP3, 	new ResourceConfig { 
				material = "BackdropBuildingsCP3Material", 		atlasjson = "BackdropsCP3_Config",			scale = 2 }},
			{ MaterialName.Sky, 		new ResourceConfig { 
				material = "SkyMaterial", 						atlasjson = "Sky_Config" }},

			{ MaterialName.Preorder,	new ResourceConfig { 
				material = "PreorderMaterial", 					atlasjson = "Preorder_Config",			scale = 2, zrandgroup = 1 }},
			{ MaterialName.CP1,			new ResourceConfig { 
				material = "CP1Material", 						atlasjson = "CP1_Config",				scale = 2 }},
			{ MaterialName.CP2,			new ResourceConfig { 
				material = "CP2Material", 						atlasjson = "CP2_Config",				scale = 2 }},
			{ MaterialName.CP3,			new ResourceConfig { 
				material = "CP3Material", 						atlasjson = "CP3_Config",				scale = 2 }},
			{ MaterialName.CP4,			new ResourceConfig { 
				material = "CP4Material", 						atlasjson = "CP4_Config",				scale = 2 }},
		};

		Material _fallbackMaterial;

		public MaterialManager()
		{
		}

		public override List<Type> GetManagerDependencies()
		{
			return new List<Type> {
			};
		}

		public override void Initialize(SessionContext ctx)
		{
			base.Initialize(ctx);
			// The built-in dictionaries use MaterialNameComparer so the enum keys compare through
			// it rather than through the default enum comparer.
			_materials = new Dictionary<MaterialName, Material>(new MaterialNameComparer());
			_atlases = new Dictionary<MaterialName, Atlas>(new MaterialNameComparer());
			_modmaterials = new Dictionary<string, Dictionary<string, Material>>();
			_modatlases = new Dictionary<string, Dictionary<string, Atlas>>();

			animStates = new ObjectPool<AnimationState>();
			animStates.Initialize();

			// The fallback must exist before anything is looked up, because GetMaterial returns it
			// whenever a lookup misses.
			InitializeFallbackAssets(ref _fallbackMaterial);
			LoadBuiltins();
			LoadMods();
		}

		public override void Release()
		{
			UnityEngine.Object.Destroy(_fallbackMaterial);
			_fallbackMaterial = null;

			animStates.Release();
			animStates = null;

			DictionaryUtil.Clear(_modmaterials);
			DictionaryUtil.Clear(_modatlases);
			_materials.Clear();
			_atlases.Clear();

			base.Release();
		}

        private void LoadBuiltins()
        {
			foreach (var item in BUILTIN_ATLASES)
			{
				var atlasname = item.Key;
				var config = item.Value;

				// A null material or atlasjson skips that half of the entry, so a name can have an
				// atlas without a material, or the reverse.
				if (config.material != null)
				{
					var material = Resources.Load(config.material) as Material;

					if (material != null)
					{
						_materials[atlasname] = material;
					}
					else
					{
						Logger.Error("Failed to load material: " + atlasname);
					}
				}

				if (config.atlasjson != null)
				{
					var atlas = ResourceUtil.LoadParseAndDeserialize<Atlas>(config.atlasjson, ResourceType.JSONFile);

					if (atlas != null)
					{
						atlas.scale = config.scale;
						atlas.zrandgroup = config.zrandgroup;
						_atlases[atlasname] = atlas;
					}
					else
					{
						Logger.Error("Failed to load atlas: " + atlasname);
					}
				}
			}
		}

        /// <summary>
        /// Never returns null. A miss gives the 8x8 fallback material. Mod lookups go by the
        /// entity's mod id and the sprite name, because every mod texture is its own material.
        /// </summary>
        public Material GetMaterial(MaterialName name, EntityTemplate config, string spritename)
        {
			var result = (Material)null;

			if (name != MaterialName.Mod)
				result = _materials.FindOrNull(name);
			else
				result = _modmaterials.FindOrNull(config.ident.modid, spritename);

			if (result == null)
			{
				// Preorder misses are expected and are not logged, while every other miss warns.
				if (name != MaterialName.Preorder) Logger.Warning("Can't find material named " + name + "/" + config.template + "/" + spritename);
				result = _fallbackMaterial;
			}

			return result;
        }

        /// <summary>
        /// Unlike GetMaterial this has no fallback and returns null on a miss, so callers must
        /// check the result.
        /// </summary>
        public Atlas GetAtlas(MaterialName name, EntityTemplate config, string spritename)
        {
			var result = (Atlas)null;

			if (name != MaterialName.Mod)
				result = _atlases.FindOrNull(name);
			else
				result = _modatlases.FindOrNull(config.ident.modid, spritename);

			if (result == null)
			{
				if (name != MaterialName.Preorder) Logger.Warning("Can't find atlas named " + name + "/" + config.template + "/" + spritename);
			}

			return result;
        }

        public SpriteDefinition GetSprite(MaterialName atlasname, EntityTemplate config, string spritename)
		{
			var atlas = GetAtlas(atlasname, config, spritename);
			// A missing atlas yields null quietly, after GetAtlas has already warned, and a
			// missing frame warns through FindOrWarn.
			return atlas == null ? null : atlas.frames.FindOrWarn(spritename, "Can't find sprite named");
		}

        private void InitializeFallbackAssets(ref Material material)
        {
			// The texture is 8x8 RGBA32 with no mip chain and its pixels are never written. The
			// material takes its shader settings from the "Mods Material" resource.
			var texture = new Texture2D(8, 8, TextureFormat.RGBA32, mipChain: false);
			var shader = Resources.Load(MODS_MATERIAL_PREFAB) as Material;
			material = new Material(shader);
			material.mainTexture = texture;
		}

        /// <summary>
        /// Each mod texture becomes one material plus a one-frame atlas whose frame covers the
        /// whole texture at scale 2. A later texture with the same name in the same mod replaces
        /// the earlier one.
        /// </summary>
        private void LoadMods()
        {
			var shader = Resources.Load(MODS_MATERIAL_PREFAB) as Material;

			var moditems = Game.serv.mods.GetEnabledMods();

			foreach (var moditem in moditems)
			{
				// Both sub-dictionaries are created even for a mod with no textures, so later
				// lookups for that mod find an empty dictionary.
				var atlasdict = _modmaterials.FindOrMakeSubDictionary(moditem.id);
				var jsondict = _modatlases.FindOrMakeSubDictionary(moditem.id);
				var textures = Game.serv.mods.LoadAllAtlases(moditem);

				foreach (var item in textures)
				{
					var material = new Material(shader);
					material.mainTexture = item.texture;
					atlasdict[item.name] = material;

					var rect = new Bounds
					{
						x = 0,
						y = 0,
						w = item.texture.width,
						h = item.texture.height,
					};

					var sprite = new SpriteDefinition
					{
						frame = rect,
					};

					var atlas = new Atlas
					{
						frames = new Dictionary<string, SpriteDefinition> {
							{ item.name, sprite }
						},
						scale = 2
					};

					jsondict[item.name] = atlas;
				}
			}
		}
	}
}
