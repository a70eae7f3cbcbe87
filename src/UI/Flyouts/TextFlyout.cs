/*
 * Text flyout that builds its prefab under the HUD flyout container, destroys it on release and
 * hides it on reset. Set shows text in a given color, black by default, and fades its alpha to 0
 * over the flyout's duration.
 */
using TMPro;
using UnityEngine;
using MideTra.Utils;
using Game.Util;
using Game.Session.Board;

namespace Game.UI.Flyouts
{
    public class TextFlyout : BaseFlyout
    {
        public override void InitializeGameObject()
        {
            this.go = UIUtil.MakeUIPrefab(type);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the container.
            this.go.transform.SetParent(Game.ctx.hud.flyouts.container, false);
        }

        public override void ReleaseGameObject()
        {
            GameObject.Destroy(this.go);
            this.go = null;
        }

        public override void Reset()
        {
            this.go.SetActive(false);
        }

        public void Set(string text)
        {
            Set(text, Color.black);
        }
        public void Set(string text, Color color)
        {
            string str = text;

            this.go.SetActive(true);

            var tmpro = UIUtil.GetTextMesh(this.go, "Text");
            tmpro.color = color;
            tmpro.canvasRenderer.SetAlpha(1f);
            tmpro.text = str;
            // The fade ignores time scale and uses the current duration, so Set should follow
            // Start.
            tmpro.CrossFadeAlpha(0, duration, true);
        }
    }
}
