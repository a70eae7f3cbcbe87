using Game.Services;
using Game.Services.Screens;
using Game.Util;

namespace Game.Screens
{

    internal class GSServicesInitialized : GSBase
    {
        public override void OnPushed(object stack)
        {
            base.OnPushed(stack);

            // Hack for high-dpi mobile recs
            if (Game.settings.isMobile)
            {
                float dpi = Game.serv.input.dpi;

                if (dpi >= 300.0f)
                {
                    // A dpi of 300 or more doubles the UI scale, and 250 up to 300 scales it by
                    // 1.5. Lower densities keep the scaler's own value.
                    UIUtil.FindCanvas().GetComponent<UnityEngine.UI.CanvasScaler>().scaleFactor = 2;
                }
                else if (dpi >= 250.0f)
                {
                    UIUtil.FindCanvas().GetComponent<UnityEngine.UI.CanvasScaler>().scaleFactor = 1.5f;
                }
            }
        }
        public override void OnPopped()
        {
            base.OnPopped();
        }
    }
}
