using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Collections.Generic;
using Game.Util;
using Game.Services;
using Game.Session.Entities.Config;
using MideTra.Utils;

namespace Game.Session.Assets
{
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

			{ MaterialName.Backdrops, 	new ResourceConfig { 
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
