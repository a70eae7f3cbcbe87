using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Values;
using System;
using System.Collections.Generic;

namespace Game.Session.Entities.Config
{
    public class WallpaperConfig
    {
		/// <summary>
		/// Left unassigned, so this id is null.
		/// </summary>
		public static readonly string NO_WALLPAPER_ID;

		public static readonly string INVISIBLE_ID = "invisible";

		public static readonly string INVISIBLE_GLASS_ID = "invisible-glass";

		public string id;
		public string animfront;
		public string animside;
        public string lockey;
        public int cost;
        /// <summary>
        /// Defaults to solid.
        /// </summary>
        public bool solid                   = true;
        public LobbyType lobbytype;
        /// <summary>
        /// Defaults to 1.
        /// </summary>
        public int lobbyheight              = 1;

        public enum LobbyType
        {
            None,
            Bottom,
            MiddleOrTop,
        }
    }

    public class FloorConfig : BaseConfig
    {
        public override Type GetComponentType()
        {
            return typeof(FloorComponent);
        }

        public FloorType                        floortype;
        public List<string>                     piecesabove                 = new List<string>();
        public List<string>                     ucabove                     = new List<string>();
        public List<string>                     piecesbelow                 = new List<string>();
        public List<string>                     ucbelow                     = new List<string>();
        public List<string>                     skybridge                   = new List<string>();
        public List<string>                     ucskybridge                 = new List<string>();
        public int                              extension                   = 0;
        public SmartValueLocationBasedConfig    floorbuildcost              = new SmartValueLocationBasedConfig();
        public List<WallpaperConfig>            wallpapers                  = new List<WallpaperConfig>();

        /// <summary>
        /// Linear search by id; returns null when there is no match, and the first entry wins on
        /// duplicates.
        /// </summary>
        public WallpaperConfig FindWallpaper(string id)
        {
            int count = wallpapers.Count;
            for (int i = 0; i < count; i++)
            {
                if (wallpapers[i].id == id)
                {
                    return wallpapers[i];
                }
            }
            return null;
        }
    }

}
