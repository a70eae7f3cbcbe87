using Game.Services;
using Game.Services.Screens;
using Game.Services.Filesystem;

namespace Game.Screens
{
    public class GSLoadGame : GSBase
    {
        public enum LoadType
        {
            ByFileName,
            AlreadyParsed,
        }

        /// <summary>
        /// Set by the constructors: ByFileName when built from a save id, AlreadyParsed when built
        /// from a hashtable.
        /// </summary>
        LoadType _loadtype = LoadType.ByFileName;
        string _saveId = null;
        System.Collections.Hashtable _parsedfile = null;
        bool _first = true;

        public GSLoadGame(string saveId) 
        {
            this._saveId = saveId;
            this._parsedfile = null;
            this._loadtype = LoadType.ByFileName;
        }

        public GSLoadGame(System.Collections.Hashtable parsedfile)
        {
            this._saveId = null;
            this._parsedfile = parsedfile;
            this._loadtype = LoadType.AlreadyParsed;
        }

        //--------------------------------------------------------------
        public override void OnActivated()
        {
            base.OnActivated();

            // OnActivated runs again when a screen above this one is popped, so the flag keeps the
            // load and push from happening twice.
            if(_first)
            {
                _first = false;

                SaveFile saveFile = null;

                switch(_loadtype)
                {
                    case LoadType.ByFileName:       saveFile = Game.serv.saveload.LoadGame(_saveId); break;
                    case LoadType.AlreadyParsed:    saveFile = new SaveFile(null, _parsedfile); break;
                    // saveFile stays null here, and GSStartSession then starts a session from a
                    // null scenario.
                    default:                        Logger.Error("Unexpected load type: " + _loadtype); break;
                }

                // The load result is handed on even if LoadGame returned null.
                Game.serv.screens.Push(new GSStartSession(saveFile));
            }
        }
    }
}
