using Game;
using Game.Entities.Config;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Systems.Events;
using Game.UI.Session;
using MideTra.Math;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Sim
{
	public class CloudGate
	{
		/// <summary>
		/// Only rendered if quality is on high.
		/// </summary>
		private bool _active;

		private Rect _bounds;
		private GameObject _cloudContainer;

		private readonly List<CloudInfo> _defs = new List<CloudInfo>()
		{
			new CloudInfo()
			{
				template = "backdrop-cloud-large",
				max = 4,
				velocity = 2.0f,
				height = new RandomRangeF(2000, 4000),
				distance = new RandomRangeF(1000, 2000)
			},
			new CloudInfo()
			{
				template = "backdrop-cloud-medium",
				max = 4,
				velocity = 3.0f,
				height = new RandomRangeF(1500, 3000),
				distance = new RandomRangeF(1000, 2000)
			},
			new CloudInfo()
			{
				template = "backdrop-cloud-small",
				max = 5,
				velocity = 5.0f,
				height = new RandomRangeF(1200, 2500),
				distance = new RandomRangeF(1000, 2000)
			},
		};

		private IRandom _rng;
		private float _lastUpdateTime;
		private float _lastUpdateDt;
		private Color _lastColor;
		private Action<CloudInfo, Entity> _updateCloud;
		private Action<CloudInfo, Entity> _updateCloudColor;
		private SpriteConfig.SpritePicker _cloudPicker;

		public void Initialize()
		{
			_active = serv.camera.IsQualityHighest;
			_bounds = BoardManager.GenerateBackdropBounds();
			_rng = new Xorshift();
			// Seeded from the wall clock, so cloud layout differs each run and is kept apart from
			// the player's saved rng.
			_rng.Init(DateTime.Now);
			_cloudContainer = new GameObject();
			_cloudContainer.name = "clouds";
			_cloudPicker = new SpriteConfig.SpritePicker(AnimPicker);
			_updateCloud = UpdateCloud;
			_updateCloudColor = UpdateCloudColor;

			// Clouds are only created on highest quality; Update then returns early, so nothing
			// else touches them while inactive.
			if (_active) _defs.ForEach(GenerateInitialClouds);

			//reset timers after everything else is loaded
			ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnGameReady);
			ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnGameReady);
		}

		public void Release()
		{
			ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnGameReady);
			ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnGameReady);
			//remove all clouds  else they pop up in the map view because the container is moved there, too
			_defs.ForEach(RemoveAllCloudsOnShutdown);
			//remove container
			UnityEngine.Object.Destroy(_cloudContainer);
			_cloudContainer = null;
			//don't bother with pickers since they don't hold refs to outside stuff
		}

		private void OnGameReady(GameEvent gev)
		{
			// Resets the timer once loading ends, so load time does not become one huge first step
			// that jumps every cloud.
			_lastUpdateTime = ctx.clock.elapsedSimSeconds;
		}

		private void ForEachCloud(Action<CloudInfo, Entity> fn)
		{
			for (int i = 0, l = _defs.Count; i < l; i++)
			{
				var cdef = _defs[i];
				for (int j = 0, m = cdef.clouds.Count; j < m; j++)
				{
					fn(cdef, cdef.clouds[j]);
				}
			}
		}

		internal void Update()
		{
			if (!_active) return;

			// Clouds move by sim time elapsed since the last update.
			_lastUpdateDt = ctx.clock.elapsedSimSeconds - _lastUpdateTime;

			_lastUpdateTime = ctx.clock.elapsedSimSeconds;
			ForEachCloud(_updateCloud);
		}

		#region color

		internal void Colorize(Color c)
		{
			_lastColor = c;
			ForEachCloud(_updateCloudColor);
		}

		private void UpdateCloudColor(CloudInfo def, Entity cloud)
		{
			cloud.components.sprite.SetColor(_lastColor, false);
		}

		#endregion

		private AnimationEntry AnimPicker(List<AnimationEntry> list)
		{
			return _rng.PickElement(list);
		}

		private void UpdateCloud(CloudInfo def, Entity cloud)
		{
			var mpos = cloud.components.sprite.GetAnimationPosition();
			mpos.x += def.velocity * _lastUpdateDt;
			// A cloud past the right edge wraps to a random distance left of the bounds and gets a
			// fresh random animation, so the count per type stays fixed at max.
			if (mpos.x > _bounds.xMax)
			{
				mpos.x = _bounds.xMin - _rng.Generate(def.distance);

				cloud.components.sprite.SetAnimation(global::Game.Components.SpriteComponent.DEFAULT_ANIMATION, true, _cloudPicker);
			}

			cloud.components.sprite.MoveAnimation(mpos);
		}

		/// <summary>
		/// Don't want to poof them, so generate them offscreen and let them move into place.
		/// </summary>
		/// <param name="def"></param>
		private void GenerateInitialClouds(CloudInfo def)
		{
			for (var i = 0; i < def.max; i++)
			{
				GenerateCloud(def, true);
			}
		}

		private Entity GenerateCloud(CloudInfo def, bool anywhere)
		{
			var y = _rng.Generate(def.height);
			// Initial clouds scatter from 1000 left of the bounds to the right edge, so some start
			// visible and others drift in.
			var x = !anywhere ? _bounds.xMin - _rng.Generate(def.distance) : _rng.Generate(_bounds.xMin - 1000, _bounds.xMax);
			var cloud = ctx.entityman.CreateByName(def.template, 0);
			cloud.components.sprite.MoveAnimation(new WorldPos(x, y));
			cloud.go.transform.SetParent(_cloudContainer.transform, true);
			def.clouds.Add(cloud);
			return cloud;
		}

		private class CloudInfo
		{
			public string template;
			public int max;
			public float velocity;
			public RandomRangeF height;
			public RandomRangeF distance;
			public List<Entity> clouds = new List<Entity>();
		}

		private void RemoveAllCloudsOnShutdown(CloudInfo def)
		{
			// Always removes index 0 because RemoveCloud shrinks the list.
			while (def.clouds.Count > 0) { RemoveCloud(def, def.clouds[0], true); }
		}

		private void RemoveCloud(CloudInfo def, Entity cloud, bool shutdown)
		{
			def.clouds.Remove(cloud);
			ctx.entityman.DestroyEntity(cloud, shutdown);
		}
	}
}
