/*
 * Owns the simulation's sub-managers. They are initialized in the order of the fields, so a later
 * one can use an earlier one while it sets up (the player hooks the business day, the economy and
 * golden ages hook the player), and released in reverse. Each frame it passes the clock's minute,
 * hour and day changes on to the sub-managers that work at that pace; the rest run from their own
 * clock alarms and listeners. Save, load and their notifications go to the sub-managers that take
 * part, each under its field name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Systems.Events;

namespace Game.Session.Sim
{
	public class SimManager : BaseManager, ISaveLoadObserver, ISaveLoadProvider
	{
		public BusinessManager biz;
		public Player player;
		public EconomyManager economy;
		public ConsultantManager consultants;
		public GoldenAgeManager goldenage;
		public HotelManager hotel;
		public InfrastructureManager infra;
		public EventSpaceManager eventspaces;
		public SupportTaskManager support;
		public PeepManager peeps;
		public MoveInsManager moveins;
		public SpawnerManager spawners;
		public ApartmentManager apts;
		public PrestigeManager prestige;
		public RandomEventsManager randomevents;

		public SimManager()
		{
		}

		public override List<Type> GetManagerDependencies()
		{
			return new List<Type> { typeof(EventBus), typeof(GameClock), typeof(EntityManager), typeof(BoardManager) };
		}

		public override void Initialize(SessionContext ctx)
		{
			base.Initialize(ctx);
			biz				= SubInit(this, new BusinessManager());
			player			= SubInit(this, new Player());
			economy			= SubInit(this, new EconomyManager());
			consultants		= SubInit(this, new ConsultantManager());
			goldenage		= SubInit(this, new GoldenAgeManager());
			hotel			= SubInit(this, new HotelManager());
			infra			= SubInit(this, new InfrastructureManager());
			eventspaces		= SubInit(this, new EventSpaceManager());
			support			= SubInit(this, new SupportTaskManager());
			peeps			= SubInit(this, new PeepManager());
			moveins			= SubInit(this, new MoveInsManager());
			spawners		= SubInit(this, new SpawnerManager());
			apts			= SubInit(this, new ApartmentManager());
			prestige		= SubInit(this, new PrestigeManager());
			randomevents	= SubInit(this, new RandomEventsManager());
		}

		public override void Release()
		{
			randomevents	= SubRelease(this, randomevents);
			prestige		= SubRelease(this, prestige);
			apts			= SubRelease(this, apts);
			spawners		= SubRelease(this, spawners);
			moveins			= SubRelease(this, moveins);
			peeps			= SubRelease(this, peeps);
			support			= SubRelease(this, support);
			eventspaces		= SubRelease(this, eventspaces);
			infra			= SubRelease(this, infra);
			hotel			= SubRelease(this, hotel);
			goldenage		= SubRelease(this, goldenage);
			consultants		= SubRelease(this, consultants);
			economy			= SubRelease(this, economy);
			player			= SubRelease(this, player);
			biz				= SubRelease(this, biz);
			base.Release();
		}

		/// <summary>
		/// The clock has already advanced this frame. A frame crossing a boundary runs that pace
		/// once, minute work first, then hourly, then daily.
		/// </summary>
		public override void Update()
		{
			base.Update();
			var clock = ctx.clock;

			if (clock.DidMinuteChangeOnLastFrame(0))
			{
				hotel.DoMinuteUpdate();
				infra.DoMinuteUpdate();
				eventspaces.DoMinuteUpdate();
				moveins.DoMinuteUpdate();
				goldenage.DoMinuteUpdate();
				randomevents.DoMinuteUpdate();
			}

			if (clock.DidHourChangeOnLastFrame(0))
			{
				economy.DoHourlyUpdate();
				eventspaces.DoHourlyUpdate();
				moveins.DoHourlyUpdate();
				apts.DoHourlyUpdate();
				prestige.DoHourlyUpdate();
			}

			if (clock.DidDayChangeOnLastFrame())
			{
				hotel.DoDailyUpdate();
				prestige.DoDailyUpdate();
			}
		}

		#region Implementation of ISaveLoadObserver

		public void OnBeforeSave()
		{
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, delegate (System.Reflection.MemberInfo member, ISaveLoadObserver observer)
			{
				observer.OnBeforeSave();
			});
		}

		public void OnAfterLoad()
		{
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, delegate (System.Reflection.MemberInfo member, ISaveLoadObserver observer)
			{
				observer.OnAfterLoad();
			});
		}

		#endregion

		#region Implementation of ISaveLoadProvider

		public Hashtable Save()
		{
			return SaveLoadUtils.SaveMembersByName(this);
		}

		public void Load(Hashtable data)
		{
			SaveLoadUtils.LoadMembersByName(this, data);
		}

		#endregion
	}
}
