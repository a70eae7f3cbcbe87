using Game.Services;
using Game.Services.Screens;
using Game.Session;
using Game.Session.Input;

namespace Game.Screens
{

    public class GSStartSession : GSBase
    {
        global::Game.Services.Filesystem.SaveFile savefile;
        ScenarioConfig scenario;
        bool _initialized = false;

        //-----------------------------
        public GSStartSession(ScenarioConfig scenario)
        {
            this.scenario = scenario;
        }

        //-----------------------------
        public GSStartSession(global::Game.Services.Filesystem.SaveFile savefile)
        {
            this.savefile = savefile;
        }

        //-----------------------------
        public override void OnActivated()
        {
            base.OnActivated();

            bool isSaveFile = savefile != null;
            // The new context is set before initializing so that Game.ctx can be used in the lines
            // that follow.
            Game.instance.SetSessionContext(new SessionContext());
            try
            {
                if (isSaveFile)
                {
                    // For a save, the scenario comes from the save data, replacing any scenario
                    // passed to the other constructor.
                    scenario = Game.ctx.LoadConfig(savefile.data);
                    Game.ctx.Initialize(scenario, isSaveFile);
                }
                else
                {
                    Game.ctx.Initialize(scenario, isSaveFile);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("GSStartSession error: " + e.ToString());
                // On failure this screen pops itself. OnDeactivated then clears the context, and
                // because _initialized is false, Release is skipped.
                Game.serv.screens.Pop();
                return;
            }

            Game.ctx.StartInitializeManagers(savefile, () =>
            {
                DefaultInputMode.Start(false);
                // Set only when manager setup completes, so deactivating earlier leaves the
                // context unreleased.
                _initialized = true;
            });
        }

        //-----------------------------
        public override void OnDeactivated()
        {
            // Input is flushed before the context goes away so queued events do not reach a
            // released session.
            Game.serv.input.Flush();

            if(_initialized)
            {
                Game.ctx.Release();
            }

            Game.instance.SetSessionContext(null);
            base.OnDeactivated();
        }
    }
}
