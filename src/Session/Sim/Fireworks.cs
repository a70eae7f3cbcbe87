using Game;
using Game.Systems;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Session.Entities.Components;
using Game.Services;
using Game.Session.Entities.Config;
using Game.Session.Assets;
using Game.Components;
using Game.UI.Session;
using Game.Session.Entities;
using Game.Session.Board;
using UnityEngine;

namespace Game.Session.Sim
{
	/// <summary>
	/// Controls firework state and animation.
	/// </summary>
	public class Fireworks
	{
		private const string FIREWORKS_PREFAB = "Fireworks";

		private float _endtime;
		private ParticleSystem _fireworks;

		public void Initialize()
		{
		}

		public void Release()
		{
			//kill it so it doesn't get left behind
			StopFireworks();
		}

		public void Update()
		{
			if (_fireworks == null) return;

			if (ctx.clock.elapsedSimSeconds > _endtime)
			{
				StopFireworks();
			}
		}

		public void StartFireworks()
		{
			// Only one fireworks instance at a time; calls made while it runs are ignored.
			if (_fireworks != null) return; //already started
			var prefab = serv.resources.GetOrLoadGlobalResource(FIREWORKS_PREFAB);
			var go = (GameObject.Instantiate(prefab) as GameObject);
			if (go == null) return;
			_fireworks = go.GetComponent<ParticleSystem>();
			_fireworks.gameObject.name = FIREWORKS_PREFAB;
			// Ends 7 sim seconds after the particle system duration so the last bursts can finish
			// before the object is destroyed.
			_endtime = ctx.clock.elapsedSimSeconds + _fireworks.main.duration + 7f; //just to be sure
		}

		public void StopFireworks()
		{
			if (_fireworks == null) return; //already stopped
			UnityEngine.Object.Destroy(_fireworks.gameObject);
			_fireworks = null;
			_endtime = 0;
		}
	}
}
