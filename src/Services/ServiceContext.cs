using System;
using System.Collections.Generic;
using System.Linq;
using MideTra.Services;
using MideTra.Serializer;
using Game.UI.MouseOvers;

namespace Game.Services {
    /// <summary>
    /// Owns all game services. The public IService fields are filled by reflection, and their
    /// declaration order is the start order.
    /// </summary>
    public class ServiceContext : IReceiver {
        public ActionSequencer sequencer = null;
        public Serializer serializer = null;
        public Settings.RemoteSettingsService remotesettings = null;
        public LoggerService log = null;
        public SaveLoadService saveload = null;
        public AnalyticsService stats = null;
        public ResourceService resources = null;
        public GlobalSettingsService globals = null;
        public LocalizationService loc = null;
        public DialogService dialogs = null;
        public CameraService camera = null;
        public Screens.GameScreenService screens = null;
        public Input.KeyboardService keyboard = null;
        public Input.InputService input = null;
        public MouseOverService mouseovers = null;
        public AudioService audio = null;
        public PrologService prolog = null;
        public Platform.PlatformService platform = null;
        public TutorialService tutorial = null;
        public ScenarioService scenarios = null;
        public ModsService mods = null;
        public AchievementsService achievements = null;

        private AsyncBarrier _barrier;
        private Action _initContinuation;
        private List<IService> _allServices;
        private List<IUpdateService> _updateServices;
        private bool _initialized = false;

        /// <summary>
        /// The continuation runs once, after every IAsyncService has signalled. It may run inside
        /// this call when all of them finish synchronously.
        /// </summary>
        public void Initialize(Action continuation) {
            _initContinuation = continuation;

            // Creates an instance for each IService member. The serializer hooks below rely on
            // 'serializer' now being set.
            this.MakeMemberInstances<IService>();
            _allServices = this.GetMemberInstances<IService>();
            // Update order follows start order.
            _updateServices = _allServices.Select((service) => service as IUpdateService).Where((service) => !(service == null)).ToList();
            
            // Hooked before any service initializes, so definition files loaded during start-up
            // already report bad data.
            serializer.ErrorOnSpuriousData = (name, data) => { Logger.Error(name + " - " + data); };
            serializer.ErrorOnUnexpectedCollections = (name) => { Logger.Error(name); };
            serializer.ErrorOnUnknownTypes = (name, data) => { Logger.Error(name + " - " + data); };

            // Stage 1 - discover services, instantiate them, and pass control to each
            _allServices.ForEach(InitializeService);

            // Stage 2 - barrier to allow some of them to do their deferred setup
            List<ISender> asyncSenders = _allServices.Where((service) => service is IAsyncService).Select((service) => service as ISender).ToList();
            // Every IAsyncService must also be an ISender. Otherwise the cast yields null and the
            // barrier fails on it.
            _barrier = new AsyncBarrier(asyncSenders);

            // Stage 3 - runs after barrier receives all events (in this or continued frames)
            _barrier.AddReceiver(this);
        }

        /// <summary>
        /// Services are released in reverse start order, so a service is released before the
        /// services it started after.
        /// </summary>
        public void Release() {
            sequencer.PrepareForShutdown();
            _initContinuation = null;

            // Detaches this context so a late barrier completion cannot run the cleared
            // continuation.
            _barrier.RemoveAllReceivers();
            _barrier = null;

            // Reverses the list in place. It is cleared right after.
            _allServices.Reverse();
            _allServices.ForEach(ReleaseService);

            _allServices.Clear();
            _allServices = null;
            _updateServices = null;

            this.RemoveMemberInstances<IService>();
        }

        public void Update() {
            // No service gets Update calls until the async start-up has completed.
            if (!_initialized) {
                return;
            }

            for (int ii=0, len=_updateServices.Count; ii < len; ii++) {
                _updateServices[ii].Update();
            }
        }

        private void InitializeService(IService service) {
            service.Initialize();
        }

        private void ReleaseService(IService service) {
            service.Release();
        }

        /// <summary>
        /// The continuation runs before the flag is set, so services are not updated during the
        /// continuation itself.
        /// </summary>
        public void OnReceive(ISender sender) {
            _initContinuation();
            _initialized = true;
        }
    }
}
