/*
 * Owns one play session's managers and drives their lifecycle. Initialize creates every
 * BaseManager member by reflection. StartInitializeManagers then adds steps to the sequencer: a
 * progress reset, each manager's Initialize, and, when there is a save, each provider's Load
 * followed by OnAfterLoad. A final step marks the session ready and calls back. Update ticks
 * managers only once that flag is set. Release tears them down in reverse order. Saving gathers
 * the members by name and adds the scenario. Autosaving and quitting share the IsAutosaving flag,
 * so a quit cannot pop screens while a save is running.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Game.AI;
using Game.Screens;
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Screens;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.UI.Popups;
using Game.UI.Session;
using Game.UI.Session.HUD;
using Game.Util;
using MideTra.Serializer;

namespace Game.Session
{
	public class SessionInitStatus
	{
		public bool loading;
		public int target, sofar;
		/// <summary>
		/// A zero target reports full progress so there is no divide by zero; for example, sofar 3
		/// of target 12 gives 0.25.
		/// </summary>
		public float progress => this.target == 0 ? 1.0f : (float)this.sofar / (float)this.target;
		public void Reset(bool loading, int target)
		{
			this.loading = loading;
			this.target = target;
			this.sofar = 0;
		}
		public void Advance()
		{
			this.sofar += 1;
		}
		public string GetStatus()
		{
			// The loading flag picks the label, so the load phase reads differently from the
			// manager setup phase.
			string text = this.loading ? "hud.loadingfile" : "hud.loading";
			return Loc.Get(text, "percent", Loc.Percentage(progress));
		}
	}

	public class SessionContext
	{
		public bool loading { get; private set; }
		public ScenarioConfig scenario;
		public EventBus events;
		public GameClock clock;
		public MaterialManager materials;
		public LayoutManager layouts;
		public EntityManager entityman;
		public BoardManager board;
		public ScheduleManager schedule;
		public GoalTracker goal;
		public SimManager sim;
		public QuestManager quest;
		public MedalManager medals;
		public BackdropManager backdrop;
		public HUDManager hud;
		public StartupLevelGenerator levelgen;
		public KeyboardShortcutManager debug;
		public SfxManager sfx;
		private SessionInitStatus _initStatus = new SessionInitStatus();

		/// <summary>
		/// Kept in the order that GetMemberInstances returns; Update ticks in this order and
		/// Release goes backwards through it.
		/// </summary>
		private List<BaseManager> _all;
		private bool _initializationFinished = false;

		public void Initialize(ScenarioConfig scenario, bool loading)
		{
			this.scenario = scenario;
			this.loading = loading;
			this._initializationFinished = false;
			// Clears any state left from an earlier session; the real target is set by the first
			// step that gets sequenced.
			this._initStatus.Reset(false, 0);

			//create all managers
			TypeUtils.MakeMemberInstances<BaseManager>(this);

			//remember what they are for later
			this._all = TypeUtils.GetMemberInstances<BaseManager>(this);
		}

		public void StartInitializeManagers(SaveFile savefile, System.Action onCompletion)
		{
			LoadingPopup.MakeAndShow();
			Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersInitStarting);

			//one step to set progress target
			Game.serv.sequencer.Add(delegate ()
			{
				// The reset is itself a step, so it is added ahead of the manager steps that
				// advance sofar.
				this._initStatus.Reset(false, _all.Count);
			});

			//first create / init configs
			foreach (BaseManager mgr in this._all)
			{
				this.SequenceManagerInit(mgr);
			}

			//now load savedata
			if (savefile != null)
			{
				// Only members whose name is a key in the save data are loaded; others keep the
				// state from their Initialize.
				var providers = this.GetSaveLoadProviders(savefile.data);
				Game.serv.sequencer.Add(delegate ()
				{
					// Starts a second count, with the loading label, for the load steps.
					this._initStatus.Reset(true, providers.Count);
				});
				foreach (Tuple<MemberInfo, ISaveLoadProvider> pair in providers)
				{
					this.SequenceDataLoad(pair.i1, pair.i2, savefile.data);
				}
				Game.serv.sequencer.Add(delegate ()
				{
					// Added after every Load step, so observers run only once all providers hold
					// their data.
					SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, delegate (MemberInfo member, ISaveLoadObserver provider)
					{
						provider.OnAfterLoad();
					});
				});
			}

			//one step to signal completion
			Game.serv.sequencer.Add(delegate ()
			{
				// Called after the flag and events are set, so the callback sees a fully running
				// session.
				Game.ctx.FinishedInitializingAndLoadingManagers();
				onCompletion();
			});
		}

		private List<Tuple<MemberInfo, ISaveLoadProvider>> GetSaveLoadProviders(Hashtable data)
		{
			var added = new List<Tuple<MemberInfo, ISaveLoadProvider>>();
			var providers = TypeUtils.GetMembersByType<ISaveLoadProvider>(this);
			foreach (MemberInfo p in providers)
			{
				if (data.ContainsKey(p.Name))
				{
					ISaveLoadProvider instance = TypeUtils.GetValue(p, this) as ISaveLoadProvider;
					added.Add(Tuple<MemberInfo, ISaveLoadProvider>.Make(p, instance));
				}
			}
			return added;
		}

		private void SequenceManagerInit(BaseManager mgr)
		{
			Game.serv.sequencer.Add(delegate ()
			{
				mgr.Initialize(this);
				this.UpdateProgress();
			});
		}

		private void SequenceDataLoad(MemberInfo member, ISaveLoadProvider provider, Hashtable data)
		{
			Game.serv.sequencer.Add(delegate ()
			{
				// Each provider's data is the subtable stored under its member name, the same key
				// that GetSaveLoadProviders checked.
				var table = data[member.Name] as Hashtable;
				provider.Load(table);
				this.UpdateProgress();
			});
		}

		private void UpdateProgress()
		{
			this._initStatus.Advance();
			// The popup may already be gone, in which case only the count advances.
			if (LoadingPopup.instance != null)
			{
				LoadingPopup.instance.UpdateProgress(this._initStatus.progress, this._initStatus.GetStatus());
			}
		}

		public void FinishedInitializingAndLoadingManagers()
		{
			// Set first, so Update ticks managers from here on and handlers of the start events
			// find the session marked ready.
			this._initializationFinished = true;

			//tell some managers to tell other obejects to start up
			if (this.loading)
				Game.ctx.events.SendImmediate(GameEventType.GameStartedFinishedLoading);
			else
				Game.ctx.events.SendImmediate(GameEventType.GameStartedWithoutLoading);

			Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersInitCompleted);
			LoadingPopup.HideAndDestroy();
		}

		public void Release()
		{
			Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersReleaseStarting);

			//clear owner-referenced stuff on the board so they don't release and try to interact with the board
			this.board.ClearGameBoardOnShutdown();

			// Clearing the flag keeps Update from touching _all once it is set to null below.
			this._initializationFinished = false;
			this._initStatus.Reset(false, 0);
			// Reverse order, so managers made later are released before the ones they may rely on.
			this._all.Reverse();
			this._all.ForEach(delegate (BaseManager mgr)
			{
				mgr.Release();
			});
			this._all.Clear();
			this._all = null;
			Game.serv.screens.OnSessionChange(GameScreenService.SessionEvent.ContextManagersReleaseCompleted);

			//get rid of all the information
			TypeUtils.RemoveMemberInstances<BaseManager>(this);

			//no longer valid
			this.scenario = null;

			// Covers a release that happens partway through loading, before
			// FinishedInitializingAndLoadingManagers hid the popup.
			if (LoadingPopup.showing)
				LoadingPopup.HideAndDestroy();
		}

		public bool Initialized => this._initializationFinished;
		
		public void Update()
		{
			if (!this._initializationFinished)
			{
				//we're not initialized yet!
				return;
			}

			//update all of the managers
			long count = this._all.Count;
			// Managers are ticked by index in the stored order.
			for (int i = 0; i < count; i++)
			{
				BaseManager mgr = this._all[i];
				mgr.Update();
			}
		}

		public SaveFile CreateSaveFile(string id)
		{
			//let managers finish anything they need to right before a save
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, delegate (MemberInfo member, ISaveLoadObserver provider)
			{
				// Runs before the members are turned into a table, so anything flushed here gets
				// saved.
				provider.OnBeforeSave();
			});

			//turn the managers into a hash for writing, so all the managers are tracked as savedata
			Hashtable data = SaveLoadUtils.SaveMembersByName(this);

			//add the scenario
			data["scenario"] = Game.serv.serializer.Serialize(this.scenario);

			//write the table to a savefile
			return new SaveFile(id, data);
		}

		public ScenarioConfig LoadConfig(Hashtable data)
		{
			return Game.serv.serializer.Deserialize<ScenarioConfig>(data["scenario"]);
		}

		//autosave

		public bool CanAutosaveGame
		{
			get
			{
				// No autosaving allowed during a tutorial
				return !Game.serv.tutorial.IsAnyRunning;
			}
		}

		public void AutosaveGameAndMaybeQuit(bool quitting = false)
		{
			if (!CanAutosaveGame)
			{
				Logger.Warning("Autosave not available during the tutorial named " + Game.serv.tutorial.CurrentRunningId);
				return;
			}

			//default is two autosaving files
			var id = SaveLoadUtils.FindNextAutosave();
			// If no autosave name is found, a fixed name is used and the save is still written.
			if (id == null)
			{
				Logger.Warning("Unable to find a valid autosave file name?!");
				id = "autosave";
			}

			if (quitting)
			{
				//do it immediately
				AutosaveHelper(id, doquit:true);
				return;
			}
			//show an autosave message
			var msg = new TickerEntryText(Loc.Get("ui.options.autosave.ticker", "filename", id), 2.0f);
			// The ticker shows the file name; the save itself waits one second so the message can
			// appear first.
			Game.ctx.hud.tickers.Add(msg);

			// Wait just a bit before scheduling to let the UI start showing up
			TimerUtil.RunAfterTime(() => {
				AutosaveHelper(id, doquit:false);
			}, 1f);
		}

		public bool IsAutosaving { get; private set; }

		private void AutosaveHelper(string id, bool doquit)
		{
			// While this is true QuitGame refuses to act.
			IsAutosaving = true;
			try
			{
				// A session that is not fully set up is not saved, but a pending quit still goes
				// ahead below.
				if (this.Initialized)
				{
					SaveFile savefile = Game.ctx.CreateSaveFile(id);
					Game.serv.saveload.SaveGame(savefile, Game.serv.camera.TakeScreenshotForSavefile(400, 400));
				}
			}
			catch (System.Exception smth)
			{
				// The exception is logged and swallowed, so the flag below is always reset and the
				// quit still happens.
				Logger.Error("Autosave helper exception: " + smth);
			}

			IsAutosaving = false;

			if (doquit)
				this.QuitGame();
		}

		public void QuitGame()
		{
			if (IsAutosaving)
			{
				Logger.Error("Tried to quit game in the middle of saving");
				return;
			}

			//return to main menu
			while (Game.serv.screens.Peek().GetType() != typeof(GSMainMenu))
				Game.serv.screens.Pop();
		}
	}
}
