using Game;
using Game.Services;
using Game.UI.Session;
using Game.Systems.Events;
using Game.Util;
using MideTra.Math;
using System;
using UnityEngine;

namespace Game.Session.Sim
{
	public class WeatherTracker
	{
		/// <summary>
		/// Only one FX can be in scene (otherwise performance impact big).
		/// </summary>
		const string RAIN_PREFAB_NAME = "RainMan";
		const string SNOW_PREFAB_NAME = "SnowMan";

		const int RAIN_START_HOUR = 6;
		const int RAIN_END_HOUR = 22;

		private float raingoal;
		private float rainnow;
		private GameObject _fxgo; //this is the one that is actually in the scene
		private ParticleSystem _fxemitter;

		/// <summary>
		/// How fast the rain moves toward its goal.
		/// Not percent but a multiplier applied to delta time.
		/// </summary>
		float speed = 0.05f;

		private Mode _mode;

		/// <summary>
		/// Snow mode uses the light fog colour, rain the dark one; the chosen mode stays fixed for
		/// this tracker's lifetime.
		/// </summary>
		internal void Initialize(Vector3 pos, float bgwidth)
		{
			_mode = FindPrecipitationMode();

			RenderSettings.fogColor = _mode == Mode.Snow ? foglight : fogdark;

			//actually load it from the bundle
			var prefab = serv.resources.GetOrLoadGlobalResource(_mode == Mode.Rain ? RAIN_PREFAB_NAME : SNOW_PREFAB_NAME);
			_fxgo = UnityEngine.Object.Instantiate(prefab) as GameObject;
			_fxgo.name = "Weather FX";

			//get the size, since it varies depending on background width; the width of the particle system (assuming default prefab is width of 1000 -
			//which today is its)
			var fxbgratio = bgwidth / 1000f;
			fxbgratio *= 2f; //make it bigger so it goes off screen

			_fxgo.transform.localPosition = pos;
			_fxgo.transform.localScale = new Vector3(fxbgratio, _fxgo.transform.localScale.y, _fxgo.transform.localScale.z);
			_fxemitter = _fxgo.GetComponent<ParticleSystem>();
			// Starts hidden; UpdateParticleEmitter shows it only once rain passes 0.9.
			_fxgo.SetActive(false);

			UpdateWeatherVisuals();
		}

		internal void Release()
		{
			_fxemitter = null;
			UnityEngine.Object.Destroy(_fxgo);
			_fxgo = null;
		}

		#region fog

		public readonly Color32 foglight = new Color32(139, 140, 141, 255); //day
		public readonly Color32 fogdark = new Color32(81, 84, 82, 255); //night

		//fog distance constants
		public const float fognear = 500f;
		public const float fogfar = 1100f;
		public const float fogdepth = 500f;

		#endregion

		#region update rounting

		//called from board manager
		internal void Update()
		{
			//decide whether it's going to rain this hour
			if (ctx.clock.DidHourChangeOnLastFrame())
			{
				MakeRainDecision();
			}

			//gradual scene adjust, both for board and for the ground
			//simple approach, just always move a little toward the goal for both
			float delta = (raingoal - rainnow);
			// Rain eases toward the goal by at most speed times sim delta time per frame. With
			// delta 0.5 s this is 0.025, so a full 0-to-1 change takes about 20 sim seconds.
			if (delta != 0)
			{
				UpdateCurrentRain(delta);
			}

			//doing our own simulation here limits us to one simulation of our effect
			//because of this we should only have one copy of this prefab, and it can
			//jump all over the backdrop (vs spawning copies at various locations)
			if (_fxgo.activeSelf)
			{
				// Advances the particles with sim time, so the effect follows the game clock
				// rather than real time.
				_fxemitter.Simulate(ctx.clock.deltaTimeSim, true, false); //force a simulation step
			}
		}

		/// <summary>
		/// Tries to figure out whether it should rain, how hard it wants to rain, and how fast it wants to change
		/// to that level of rain.
		/// 
		/// "Hour granularity" - this only decides if rain percentage is changed some on the hour (e.g. it doesn't 
		/// say start raining in 5 more minutes).
		///
		/// Note sensitive to time travel (specifically, will not reapply changes on _current_ hour we time travel into
		/// (since DidHourChangeOnLastFrame is mapped through, not recalculated))
		/// </summary>
		private void MakeRainDecision()
		{
			//EP1 disables rain visuals entirely
			if (ctx.scenario.backdrop == ScenarioDefinition.BackdropStyle.EP1) { raingoal = 0; return; }

			var hod = ctx.clock.currentHourOfDay;

			// Rain only stops at 22:00 and only starts at 06:00, so at most one rain decision per
			// day.
			if ((hod == RAIN_END_HOUR) && (raingoal > 0))
			{
				raingoal = 0;
			}
			if ((hod == RAIN_START_HOUR) && (raingoal == 0))
			{
				var prob = serv.globals.settings.world.weather.dailyrainprobability;
				if (GetRng().GenerateFloat() < prob)
				{
					raingoal = 1f;
					OneTimeHintUtil.ShowHint("hints.rain");
				}
			}
		}

		/// <summary>
		/// For debug display only.
		/// </summary>
		public float currentRain { get { return rainnow; } }

		/// <summary>
		/// Set 0 to 1 to turn off and on all at once.
		/// </summary>
		public float debugRainGoal { get { return raingoal;  } set { raingoal = value; } }

		private void UpdateCurrentRain(float delta)
		{
			var mod = ctx.clock.deltaTimeSim * speed;
			var clampeddelta = MathUtil.Clamp(delta, -mod, mod);
			var updated = MathUtil.Clamp(rainnow + clampeddelta, 0f, 1f);

			//only update visuals if significant change
			//this addresses performance concern of this being driven at quantum level
			//if profiling determines it doesn't matter, it could be driven at fixed intervals
			var change = Math.Abs(updated - rainnow) > 0.0001;
			if (change)
			{
				rainnow = updated;
				UpdateWeatherVisuals();
			}
		}

		#endregion

		#region visuals

		private void UpdateWeatherVisuals()
		{
			UpdateFog();
			UpdateParticleEmitter();
		}

		internal void UpdateFog()
		{
			//more rain brings the fog closer
			float clear = 1f - rainnow;
			// Interpolates start from fognear when raining fully to fogfar when clear; fog is
			// enabled only while start is below fogfar, i.e. whenever any rain is present.
			float start = MathUtil.Interpolate(clear, fognear, fogfar);
			RenderSettings.fogStartDistance = start;
			RenderSettings.fogEndDistance = start + fogdepth;

			bool fogon = RenderSettings.fog;
			bool wantfog = start < fogfar;
			if (wantfog && !fogon)
			{
				RenderSettings.fog = true;
			}
			if (!wantfog && fogon)
			{
				RenderSettings.fog = false;
			}
		}

		internal void UpdateParticleEmitter()
		{
			bool wantfx = rainnow > 0.9;
			bool fxon = _fxgo.activeSelf;
			if (wantfx && !fxon)
			{
				_fxgo.SetActive(true);
			}
			if (!wantfx && fxon)
			{
				_fxgo.SetActive(false);
			}
		}

		#endregion

		/// <summary>
		/// Snowy days.
		/// 
		/// Assumptions:
		/// - Mid December through January: Snow
		/// - Mid November to mid December; February: 50/50 snow and rain
		/// - All else: Rain. Not frequent rain.
		/// </summary>
		/// <returns></returns>
		private Mode FindPrecipitationMode()
		{
			// Uses the real-world date, not the game clock. In the 50/50 band the even or odd
			// current second decides.
			var now = DateTime.Now;
			var doy = now.DayOfYear;
			if (doy >= 350 || doy <= 31)
			{
				return Mode.Snow;
			}
			else if (doy >= 324 || doy <= 59)
			{
				var coinflip = now.Second.IsEven();
				return coinflip ? Mode.Snow : Mode.Rain;
			}
			else
			{
				return Mode.Rain;
			}
		}

		private IRandom GetRng()
		{
			return ctx.sim.player.GetRng("weather");
		}

		private enum Mode
		{
			Rain,
			Snow
		}
	}
}
