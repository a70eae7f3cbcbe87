using MideTra;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

using Game.Session;
using Game.Services;
using Game.Services.Screens;
using Game.Services.Input;
using Game.Services.Platform;
using Game.Services.Filesystem;
using Game.Screens;
using Game.UI;
using Game.UI.MainMenu;
using Game.Util;

namespace Game
{
    //--------------------------------------------------------------
    public class Game : MonoBehaviour
    {
        public const int INVALID_ID = 0;

        public static Game instance { get; private set; }
        public static GameSettings settings;
        public static ServiceContext serv;
        public static SessionContext ctx;

        void Start()
        {
            RunSettingsMigration();
            
            instance = this;
            settings = new GameSettings();
            serv = new ServiceContext();

            Logger.Log("Initializing Project Highrise version " + settings.GetVersionAndBuildString());
            serv.Initialize(this.OnInitialized);
        }

        void OnInitialized()
        {
            Logger.Log("Services initialized.");
            serv.screens.Push(new GSServicesInitialized());
            serv.screens.Push(new GSMainMenu());
        }
       
        //--------------------------------------------------------------
        void Update()
        {
            if (serv != null)
            {
                serv.Update();
            }

            if (ctx != null)
            {
                ctx.Update();
            }
        }

        //--------------------------------------------------------------
        public void SetSessionContext(SessionContext ctx)
        {
            Game.ctx = ctx;
        }

        //--------------------------------------------------------------
        public void ReclaimMemoryAsync(bool waitForGC=false)
        {
            TimerUtil.RunNextFrame(() =>
            {
                System.GC.Collect();
                Resources.UnloadUnusedAssets();

                if (waitForGC)
                {
                    System.GC.WaitForPendingFinalizers();
                }
            });
        }

        //--------------------------------------------------------------
        public void DrawDebug()
        {
            if (ctx != null && ctx.board != null)
            {
                ctx.board.DrawDebug();
            }
        }

        //--------------------------------------------------------------
        public void Stop()
        {
            serv.screens.Clear();
            serv.Release();

            serv = null;
            settings = null;

            Application.Quit();
        }

        //--------------------------------------------------------------
        private static void RunSettingsMigration()
        {
            if (Application.isMobilePlatform)
            {
                return;
            }
            
            try
            {
                if (Application.persistentDataPath.EndsWith("Beta"))
                {
                    return;
                }
                
                if (!Directory.Exists(Application.persistentDataPath))
                {
                    return;
                }

                DirectoryInfo currentInfo = new DirectoryInfo(Application.persistentDataPath);
                if (currentInfo.GetDirectories().Length > 0)
                {
                    return;
                }

                string currentPath = currentInfo.FullName;
                string betaPath = currentPath + " Beta";
                if (!Directory.Exists(betaPath))
                {
                    return;
                }
                
                DirectoryCopy(betaPath, currentPath);
            }
            catch (Exception except)
            {
                Debug.LogError(except);
            }
        }
        
        private static void DirectoryCopy(string sourceDir, string targetDir)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
            {
                return;
            }

            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = System.IO.Path.Combine(targetDir, file.Name);
                if (File.Exists(targetFilePath))
                {
                    continue;
                }
                file.CopyTo(targetFilePath, false);
            }

            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                string newTargetDir = System.IO.Path.Combine(targetDir, subdir.Name);
                DirectoryCopy(subdir.FullName, newTargetDir);
            }
        }
    }

    //--------------------------------------------------------------
    public class GameSettings
    {
        // Url links
        public const string MIDETRA_URL = "http://www.studio.example";
        public const string OBVONO_URL = "http://www.publisher.example";
        public const string SOCIAL_FACEBOOK_URL = "https://www.facebook.com/examplestudio";
        public const string SOCIAL_TWITTER_URL = "http://www.twitter.com/examplestudio";
        public const string SOCIAL_EMAILLIST_URL = "http://www.studio.example/secretproject/";
        public const string RECO_URL = "http://store.steampowered.com/recommended/recommendgame/423580";
        public const string RELEASE_NOTES = "https://static.studio.example/release-notes.txt";
        public const string PRIVACY_POLICY = "http://www.studio.example/privacy-policy";
        public const string REMOTE_SETTINGS = "http://static.studio.example/vgo.txt";
        public const string GA_ID = "UA-00000000-0";

        // Game related version
        public readonly uint version = 1006003;
        public readonly string build = "v20190114";

        // Not saved, live the lifetime of this settings object
        public DateTime? expiration;

        // Not for external use
        private readonly BuildType _buildtype = BuildType.Release;

        //--------------------------------------------------------------
        public string GetVersionString()
        {
            uint build = version % 1000;
            uint minor = (version / 1000) % 1000;
            uint major = (version / 1000000);
            return string.Format("{0}.{1}.{2}", major, minor, build);
        }

        //--------------------------------------------------------------
        public string GetVersionAndBuildString()
        {
            string versionstr = GetVersionString();
            return String.Format("{0}.{1}", versionstr, build);
        }

        //--------------------------------------------------------------
        // Build Info
        public bool isMobile { get { return Application.isMobilePlatform; } }
        public bool isDesktop { get { return !Application.isMobilePlatform; } }
        public bool showFeedbackOption { get { return false; } }
        public bool cheatsEnabled { get { return _buildtype == BuildType.Private; } }
        public bool trailerCameraControlsEnabled { get { return _buildtype == BuildType.Private; } }
        public bool modsEnabled { get { return isSteamBuild; } }
        public bool isShowFloor { get { return _buildtype == BuildType.ShowFloor; } }
        public bool isShowFloorMainMenuEnabled { get { return _buildtype == BuildType.ShowFloor && isExpired == false; } }
        public bool isRelease { get { return _buildtype == BuildType.Release; } }
        public bool isExpired
        {
            get 
            {
                if ( !expiration.HasValue )
                    return false;

                // If today is greater than the expiration date
                if ( DateTime.Compare(System.DateTime.Now, expiration.Value) > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool isEP1Enabled()
        {
            return Game.serv.platform.handler.IsPackInstalled(PackID.EP1);
        }

        public bool isLoggingBuild { get { return isSteamBuild || isDBuild; } }

        public bool isEditor
        {
            get
            {
#if UNITY_EDITOR
                return true;
#else
                return false;
#endif
            }
        }
        public bool isSteamBuild
        {
            get
            {
#if UNITY_STANDALONE_WIN && STEAM_BUILD
                return true;
#else
                return false;
#endif
            }
        }
        
        public bool isDBuild
        {
            get
            {
#if UNITY_STANDALONE_OSX && STEAM_BUILD && !RELEASE_BUILD
                return true;
#else
                return false;
#endif
            }
        }

        public bool isOBuild
        {
            get
            {
#if UNITY_STANDALONE_OSX && !STEAM_BUILD && RELEASE_BUILD
                return true;
#else
                return false;
#endif
            }
        }

        public bool isStandaloneBuild
        {
            get
            {
                return true;
            }
        }

        //--------------------------------------------------------------------------------------
        public enum BuildType
        {
            Private,
            ShowFloor,
            Release,
        }
    }
}
