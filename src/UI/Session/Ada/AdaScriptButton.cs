using Game.Session.Sim;
using Game.Util;
using Game.UI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.Ada {
	/// <summary>
	/// Holds only the name of a script; the component has no behaviour of its own.
	/// </summary>
	public class AdaScriptButton : MonoBehaviour {
		public string ScriptName;

	}
}
