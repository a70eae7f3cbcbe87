using MideTra.Math;
using Game.Session;
using Game.Systems.Requirements;
using Game.Systems.Values;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Services.Settings
{
	/// <summary>
	/// One random event; probability, start time and duration in hours come straight from tuning
	/// data.
	/// </summary>
	public class RandomEventDefinition
	{
		public string id;
		public float probability;
		public float starttime;
		public float durationhours;
		public string startdescription;
		public string enddescription;
		public bool special;
		public GameStateRequirements reqs = new GameStateRequirements();
	}

	public class RandomEventSettings
	{
		public GameStateModifierConfig baseprobability;
		public List<RandomEventDefinition> items;
	}
}
