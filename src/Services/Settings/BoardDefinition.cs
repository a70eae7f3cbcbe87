using Game.Session;
using Game.Systems.Requirements;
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
