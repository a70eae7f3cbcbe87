using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.Util;

using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.GoldenAge {
    /// <summary>
    /// Attached at runtime to each golden age button to carry its option for clicks and tooltips.
    /// </summary>
    public class GoldenAgeButtonContext : MonoBehaviour {
        public GoldenAgeOption option;
    }
}
