using System;
using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
    public static class PeepConstants
    {
        /// <summary>
        /// Happiness thresholds, from bad up to good.
        /// </summary>
        public static readonly float HappinessBad = -0.5F;
        public static readonly float HappinessOk = -0.1F;
        public static readonly float HappinessGood = 0.5F;
    }

	public class PeepFavConfig
	{
		public float            favvotes = 1F;
		public float            newvotes = 1F;
		public float            defaultvotes = 1F;
		/// <summary>
		/// Defaults to 1 day.
		/// </summary>
		public float			newageindays = 1F;
	}

	public class PeepConfig : BaseConfig
    {
        public enum HotelGuestType
        {
            None,
            Business,
            Tourist,
        }

        public string                   schedule;
        public PeepFavConfig			favs;
        public bool                     child;
        public List<SupportTaskType>    tasktypes;
        public HotelGuestType           hotelguest                      = HotelGuestType.None;
        public List<string>             goals                           = new List<string>();

        public string                   cart;

        public override Type GetComponentType()
        {
            return typeof(PeepComponent);
        }

        /// <summary>
        /// A null cart means the peep has none; an empty string still counts as a cart.
        /// </summary>
        public bool hasCart
        {
            get { return cart != null; }
        }

        /// <summary>
        /// A null list means no support tasks; an empty list still returns true.
        /// </summary>
        public bool hasSupportTasks
        {
            get { return tasktypes != null; }
        }

        public bool isHotelGuest
        {
            get { return hotelguest != HotelGuestType.None; }
        }
    }
}
