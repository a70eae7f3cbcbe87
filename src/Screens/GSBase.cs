using Game.Services;
using Game.Services.Screens;
using Game.Session;
using MideTra.Collections;
using System.Collections.Generic;

namespace Game.Screens
{

    public class GSBase : AbstractSmartStackElement
    {
        /// <summary>
        /// Null when this element sits on a stack that is not a GameScreenService.
        /// </summary>
        public GameScreenService service { get { return Stack as GameScreenService; } }
    }
}
