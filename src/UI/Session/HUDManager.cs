using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.UI.Popups;
using Game.Systems.Events;
using Game.UI.Flyouts;
using Game.UI.MouseOvers;
using Game.Services;
using Game.Session;
using Game.Session.Sim;
using Game.UI.Session.Ada;
using Game.UI.Session.HUD;
using Game.UI.Session.InfoDialogs;
using Game.UI.Session.Lot;
using Game.UI.Session.MoveIns;
using Game.UI.Session.Quests;
using Game.UI.Session.Scenarios;
using Game.Session.Board;
using Game.Session.Quests;
using Game.Session.Entities;

namespace Game.UI.Session
{
	/// <summary>
	/// Manages the dialogues on the session HUD.
	/// </summary>
	public class HUDManager : BaseManager, ISaveLoadProvider
	{
		/// <summary>
		/// Fields are filled in Initialize and set to null in Release; they are null before
		/// Initialize and after Release.
		/// </summary>
		public FlyoutManager flyouts { get; private set; }
		public HUDClock hudclock;
		public BuildRibbon newbuild;
		public HUDLayers hudmap;
		public TickerPanel tickers;
		public UnitInfoDialog unitinfo;
		public PeepInfoDialog peepinfo;
		public MoveInTenantsDialog tenantsdialog;
		public MoveInAdDialog addialog;
		public MoveInServicesDialog servicesdialog;
		public LotDisplay lots { get; private set; }
		public QuestDialog quests;
		public OneTimeHintPanel onetimehints;
		public EntityPlacementDialog placing;
		public HUDPlacementMouseover placementmo {get; private set;}

		// Keep track of all the dialog helpers.
		protected List<BaseDialog> _all;

		public HUDManager()
		{
		}

		public override List<Type> GetManagerDependencies()
		{
			// These managers must be initialised before this one, since dialogs created in
			// Initialize may use them.
			List<Type> deps = new List<Type>();
			deps.Add(typeof(EventBus));
			deps.Add(typeof(SimManager));
			deps.Add(typeof(QuestManager));
			deps.Add(typeof(GoalTracker));
			deps.Add(typeof(BoardManager));
			return deps;
		}

		/// <summary>
		/// Initialize the dialogues which will exist on this canvas.
		/// </summary>
		public override void Initialize(SessionContext ctx)
		{
			base.Initialize(ctx);
			_all = new List<BaseDialog>();

			// Permanent dialogs which always stick around.
			hudclock = AddDialogHelper(new HUDClock(), true);
			// Order of _all matters: CloseDialogs cancels the last showing cancelable dialog, so
			// later-added dialogs close first.
			newbuild = AddDialogHelper(new BuildRibbon(), true);
			hudmap = AddDialogHelper(new HUDLayers(), true);
			tickers = AddDialogHelper(new TickerPanel(), true);

			// Ephemeral dialogs which are only shown on demand.
			unitinfo = AddDialogHelper(new UnitInfoDialog());
			peepinfo = AddDialogHelper(new PeepInfoDialog());
			tenantsdialog = AddDialogHelper(new MoveInTenantsDialog());
			addialog = AddDialogHelper(new MoveInAdDialog());
			servicesdialog = AddDialogHelper(new MoveInServicesDialog());

			quests = AddDialogHelper(new QuestDialog());
			
			onetimehints = AddDialogHelper(new OneTimeHintPanel());
			placing = AddDialogHelper(new EntityPlacementDialog());

			// Other dialog subsystems.
			flyouts = new FlyoutManager();
			flyouts.Initialize();

			lots = new LotDisplay();
			lots.Initialize();

			// More dialog stuff that's in the MouseOvers system.
			placementmo = new HUDPlacementMouseover();
			Game.serv.mouseovers.Register(MouseOverType.HUDPlacementMouseover, placementmo);

			// Nothing should be showing on the HUD now.		
			Game.serv.dialogs.RefreshTopPopup();
		}

		public override void Release()
		{
			Game.serv.mouseovers.Unregister(MouseOverType.HUDPlacementMouseover);
			placementmo = null;

			lots.Release();
			lots = null;

			flyouts.Release();
			flyouts = null;

			// Released in the reverse of creation order.
			placing = RemoveDialogHelper(placing);
			onetimehints = RemoveDialogHelper(onetimehints);
			quests = RemoveDialogHelper(quests);
			servicesdialog = RemoveDialogHelper(servicesdialog);
			tenantsdialog = RemoveDialogHelper(tenantsdialog);
			addialog = RemoveDialogHelper(addialog);
			peepinfo = RemoveDialogHelper(peepinfo);
			unitinfo = RemoveDialogHelper(unitinfo);
			tickers = RemoveDialogHelper(tickers);
			hudmap = RemoveDialogHelper(hudmap);
			newbuild = RemoveDialogHelper(newbuild);
			hudclock = RemoveDialogHelper(hudclock);

			base.Release();
		}

		/// <summary>
		/// Helper function to add a new dialog.
		/// </summary>
		protected T AddDialogHelper<T>(T dialog, bool show=false) where T : BaseDialog
		{
			_all.Add(dialog);

			dialog.Initialize();

			if (show)
			{
				dialog.Show();
			}

			return dialog;
		}

		/// <summary>
		/// Helper function to remove a dialog.
		/// </summary>
		protected T RemoveDialogHelper<T>(T dialog) where T : BaseDialog
		{
			dialog.Hide();
			dialog.Release();
			_all.Remove(dialog);

			// Returns null so callers can clear their field in the same statement.
			return null;
		}

		/// <summary>
		/// Update the dialogues on the HUD.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Update dailog subsystems.
			flyouts.Update();
		}

		#region Quit / Save / Load Functions
		/// <summary>
		/// Closes the topmost open popup or cancelable dialog.
		/// </summary>
		public void OnCancel()
		{
			CloseDialogs();
		}

		/// <summary>
		/// Try to close any open "dialog frames" when the Esc-keypress happens.
		/// Returns true if at least one dialog has been closed, false otherwise.
		/// </summary>
		private bool CloseDialogs()
		{
			// First try to close one!
			var topPopup = Game.serv.dialogs.TopPopupUnsafe;
			// Popups take priority over HUD dialogs, and only one thing closes per call.
			if (topPopup != null)
			{
				topPopup.Close();
				return true;
			}

			ICancelableHudDialog d = _all.LastOrDefault(dialog =>
				dialog.showing && dialog is ICancelableHudDialog && (dialog as ICancelableHudDialog).CanCancel())
				as ICancelableHudDialog;

			if (d != null)
			{
				d.OnCancel();
				return true; // Cancelled one
			}

			return false; // Didn't cancel anything
		}

		public void OnEscape()
		{
			bool closed = CloseDialogs();

			// Escape asks to quit only when nothing was open to close.
			if (!closed)
			{
				TryAutosaveAndQuit();
			}
		}

		/// <summary>
		/// If autosave are available, ask the player whether he wants to save now.
		/// If not, just quit.
		/// </summary>
		public void TryAutosaveAndQuit()
		{
			// A running tutorial takes precedence over the save prompt; confirming stops the
			// tutorial instead of quitting.
			if (Game.serv.tutorial.IsAnyRunning)
			{
				// Confirmation box to make sure the player wants to exit tutorial mode
				string message = Loc.Get("hud.tutorialquit");
				OkCancelPopup.Show(message, OnTutorialQuit, null);
			}
			else if (Game.ctx.CanAutosaveGame)
			{
				string message = Loc.Get("hud.savequit");
				OkCancelPopup.Show(message, OnSaveQuit, null);
			}
			else
			{
				OkCancelPopup.Show(Loc.Get("hud.justquit"), Game.ctx.QuitGame, null);
			}
		}

		/// <summary>
		/// Quit without asking.
		/// </summary>
		void OnTutorialQuit()
		{
			Game.serv.tutorial.StopTutorial(false);
		}

		/// <summary>
		/// Autosave and then quit.
		/// </summary>
		void OnSaveQuit()
		{
			Game.ctx.AutosaveGameAndMaybeQuit(true);
		}

		public Hashtable Save()
		{
			// First, give notice to all of the dialogues, so that we can prepare to save.
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(
				this, (MemberInfo member, ISaveLoadObserver provider) =>
				{
					provider.OnBeforeSave();
				});

			return SaveLoadUtils.SaveMembersByName(this);
		}

		public void Load(Hashtable data)
		{
			// Observers are notified only after every member is loaded, so adjustments can rely on
			// the restored values.
			SaveLoadUtils.LoadMembersByName(this, data);

			// Now, give notice to all of the dialogues, some of them will need some adjustment after loading.
			SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(
				this, (MemberInfo member, ISaveLoadObserver provider) =>
				{
					provider.OnAfterLoad();
				});
		}
		#endregion
	}
}
