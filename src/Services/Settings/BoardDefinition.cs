using Game.Session;
using Game.Session.GameState;
using Game.Systems.Requirements;
using MideTra.Input;
using MideTra.Math;
using UnityEngine;

namespace Game.Services.Settings
{
	/// <summary>
	/// One selectable map layout; defaultChoice marks which entry is preselected.
	/// </summary>
	public class BoardDefinition
	{
		public string locname;
		public string locdesc;
		public bool defaultChoice;
		public BoardSettings def;
	}
}
