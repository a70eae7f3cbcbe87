using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Code.Music;
using Game.Services;
using Game.Services.Input;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using MideTra.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.InfoDialogs
{
    /**
        On opening an unit with the inspect mode, if no other dialog apart from the entity
        selection is open, we open this dialog. It does *not* depend on whether the entity is
        userregisterable, but we do have that as an optional flag, because some functionalities
        should not be available to the entity picker ambassador.
    */
    public class UnitInfoDialog : EntityInfoDialog, IKeyboardHandler
    {
        private CapturingKeyboardHandler _keyhandler;

        public UnitInfoDialog() : base(true, false) { }

        public KeyboardHandler GetKeyHandler()
        {
            return _keyhandler;
        }

        /// <summary>
        /// Built once per Initialize from the global settings: every SelectionMode gets a config,
        /// so the lookups in OnShow and RefreshContents never miss a key.
        /// </summary>
        static Dictionary<SelectionMode, InfoConfig> configs;

        GameObject _container;

        // Each module is a chunk of the dialog that corresponds to remotely similar toggles in the data
        GameObject _nameAndInfoModule; // About the entity - name and stats like satisfaction and instant utility value
        GameObject _workplaceInfoModule; // Hours worked, open, closed; quit or dismiss people from this job
        GameObject _variableRentModule; // For variably-priced residences/hotels: current rent/customers
        GameObject _hotelRoomInfoModule; // For hotel rooms: rate, booking, cleanliness
        GameObject _epillogueModule; // Things at the bottom of the stack

        InputField _inputField;
        string lastHappinessKey, lastHappinessChangeKey;
        List<string> lastSatReasons = new List<string>();
        /// <summary>
        /// -999 acts as "never drawn": these caches must differ from any real value so the first
        /// refresh always repaints.
        /// </summary>
        Money lastRent = (Money)(-999);
        Money lastRentToday = (Money)(-999);
        Money lastRentYesterday = (Money)(-999);
        Money lastCustomersYesterday = (Money)(-999);
        Money lastRegularCustomers = (Money)(-999);

        List<int> peeps;
        int currentPeep;
        int? lastHotelRoomId;

        static StringBuilder _sb = new StringBuilder();
        static bool showRentSlider = false;
        int _cleanupHoursLeft = -1;
        static List<int> tmp_eids = new List<int>(128); // for various passing and returning of listed eids

        static void ProcessGlobalConfigs()
        {
            // Every mode is seeded with an empty InfoConfig first so modes not listed in any
            // definition still resolve, with their modules applied as nothing.
            configs = new Dictionary<SelectionMode, InfoConfig>(new SelectionModeEqualityComparer());
            foreach (var mode in Enum.GetValues(typeof(SelectionMode)))
            {
                configs.Add((SelectionMode)mode, new InfoConfig());
            }
            List<InfoDialogDefinition> definitions = Game.serv.globals.settings.infodialog.definitions;
            foreach (InfoDialogDefinition def in definitions)
            {
                foreach (InfoModule mod in def.modules)
                {
                    // Each module is applied to every mode listed in its definition; several
                    // definitions may touch the same mode and they accumulate in file order.
                    foreach (SelectionMode mode in def.units)
                    {
                        InfoConfig infocfg = configs[mode];
                        mod.ApplyToInfoConfig(infocfg);
                    }
                }
            }
        }

        #region Ui Initializations

        protected override GameObject CreateGameObject()
        {
            return new GameObject();
        }

        protected override void InitializeGameObject()
        {
            _container.SetActive(true);
        }

        protected override void ReleaseGameObject()
        {
            _container.SetActive(false);
        }


        internal override void Initialize()
        {
            base.Initialize();
            _container = UIUtil.MakeUIPrefab(UIPrefab.InfoUnit, UIUtil.FindCanvas());
            UIUtil.AttachSFXToAllButtons(_container);
            _container.SetActive(false);

            _nameAndInfoModule = UIUtil.GetChild(_container, "NameAndInfo");
            _workplaceInfoModule = UIUtil.GetChild(_container, "WorkplaceInfo");
            _variableRentModule = UIUtil.GetChild(_container, "VariableRent");
            _hotelRoomInfoModule = UIUtil.GetChild(_container, "HotelRoomInfo");
            _epillogueModule = UIUtil.GetChild(_container, "Epilogue");

            UIUtil.GetButton(_container, "Close Button").onClick.SetListener(OnCancel);

            // Each mouseover asks GetEntity when shown, so it follows the currently selected unit;
            // the matching Unregister calls are in Release.
            Game.serv.mouseovers.Register(MouseOvers.MouseOverType.RenovateButton,
                new RenovateButtonMouseOver(GetEntity));
            Game.serv.mouseovers.Register(MouseOvers.MouseOverType.EmployeesResidentsMouseover,
                new EmployeesResidentsMouseOver(GetEntity));
            Game.serv.mouseovers.Register(MouseOvers.MouseOverType.SatisfactionInfoMouseover,
                new SatisfactionInfoMouseOver(GetEntity));
            Game.serv.mouseovers.Register(MouseOvers.MouseOverType.RelocateMouseover,
                new RelocationMouseOver(GetEntity));

            // Keys are captured only while the name field has focus, so typing a name does not
            // trigger game shortcuts.
            _keyhandler = new CapturingKeyboardHandler(() => ((_inputField != null) && _inputField.isFocused));
            // Removed again in Release; pushing in Initialize and removing there keeps the handler
            // stack balanced.
            Game.serv.keyboard.PushHandler(this);

            ProcessGlobalConfigs();
        }

        internal override void Release()
        {
            Game.serv.keyboard.RemoveHandler(this);
            _keyhandler.Reset();
            _keyhandler = null;

            Game.serv.mouseovers.Unregister(MouseOvers.MouseOverType.RelocateMouseover);
            Game.serv.mouseovers.Unregister(MouseOvers.MouseOverType.SatisfactionInfoMouseover);
            Game.serv.mouseovers.Unregister(MouseOvers.MouseOverType.EmployeesResidentsMouseover);
            Game.serv.mouseovers.Unregister(MouseOvers.MouseOverType.RenovateButton);

            UnityEngine.Object.Destroy(_container);
            base.Release();
        }

        #endregion

        #region Ui Logic

        public override void OnShow()
        {
            base.OnShow();
            // Failures are caught and logged so one broken module does not stop the dialog from
            // opening; base.OnShow has already run above.
            try
            {
                Entity entity = GetEntity();
                SelectionMode mode = entity.components.selection.config.mode;

                InfoConfig config = configs[mode];
                InitNameAndInfo(entity, config.nameAndInfo);
                InitWorkplaceInfo(entity, config.workplaceInfo);
                InitVariableRent(entity, config.variableRent);
                InitHotelRoomInfo(entity, config.hotelRoomInfo);
                InitEpilogue(entity, config.epilogue);
            }
            catch (Exception e) // must guarantee to call base.OnShow so hide/slide works
            {
                Logger.Error("Error initializing unit info for " + GetEntity() + " -> " + e);
            }
        }

        protected override void RefreshContents()
        {
            Entity entity = GetEntity();
            SelectionMode mode = entity.components.selection.config.mode;
            InfoConfig config = configs[mode];
            RefreshNameAndInfo(entity, config.nameAndInfo);
            RefreshWorkplaceInfo(entity, config.workplaceInfo);
            RefreshVariableRent(entity, config.variableRent);
            RefreshHotelRoomInfo(entity, config.hotelRoomInfo);
            RefreshEpilogue(entity, config.epilogue);
        }

        #endregion

        #region Layout: Unit Header

        // The unit header is where we (conditionally) draw:
        // - the unit name as per config, with a text box to correct it if we wish
        // - information about the unit's satisfaction

        void InitNameAndInfo(Entity entity, ModuleNameAndInfo config)
        {
            if (config == null)
            {
                _nameAndInfoModule.SetActive(false);
                return;
            }

            _nameAndInfoModule.SetActive(true);

            TextMeshProUGUI title = UIUtil.GetTextMesh(_nameAndInfoModule, "Title");
            title.text = Loc.Get("ui.info.nameandinfo");

            // The rename field is only shown for units with an instance to hold a name.
            bool hasCustomName = (config.customname) && (entity.data.unit != null) && (entity.data.unit.instance != null);
            GameObject customNameGrp = UIUtil.GetChild(_nameAndInfoModule, "Custom Name");
            customNameGrp.SetActive(hasCustomName);
            if (hasCustomName)
            {
                UIUtil.GetButton(customNameGrp, "Button").onClick.SetListener(OnNameButtonClick);
                _inputField = UIUtil.GetUIComp<InputField>(customNameGrp, "Input Field");
                _inputField.onEndEdit.SetListener(OnEndEdit);
                _inputField.text = entity.data.unit.instance.name;
            }

            TextMeshProUGUI configName = UIUtil.GetTextMesh(_nameAndInfoModule, "Config Name");
            configName.gameObject.SetActive(false);
            // The config name is shown only when there is no instance name; floors get a fixed
            // label instead.
            if (config.configname && entity.data.unit != null)
            {
                if (entity.data.unit.instance == null)
                {
                    configName.gameObject.SetActive(true);
                    configName.text = Loc.Get(entity.config.unit.locname);
                }
            }
            else if (entity.components.floor != null)
            {
                configName.gameObject.SetActive(true);
                configName.text = Loc.Get("ui.floorinfo");
            }

            bool configdesc = config.configdescription && (entity.config.unit != null) && (entity.config.unit.locdesc != null);
            TextMeshProUGUI configDesc = UIUtil.GetTextMesh(_nameAndInfoModule, "Config Description");
            configDesc.gameObject.SetActive(configdesc);
            if (configdesc)
            {
                // Meters fill a "num" placeholder in their description with the first provided
                // amount.
                if (entity.config.closet != null && entity.config.closet.IsMeter())
                {
                    configDesc.text = Loc.Get(entity.config.unit.locdesc,
                        "num", entity.components.closet.config.provides[0].ComputeProvides(entity));
                }
                else
                {
                    configDesc.text = Loc.Get(entity.config.unit.locdesc);
                }
            }

            TextMeshProUGUI opCost = UIUtil.GetTextMesh(_nameAndInfoModule, "Operating Cost");
            opCost.gameObject.SetActive(false);
            if (config.operatingcosts)
            {
                // If both a unit and a closet opex apply, the closet value wins because it is
                // assigned last; both are truncated to whole money.
                float opCostAmt = 0; 
                if (entity.config.unit != null && entity.config.unit.opx != null)
                {
                    opCostAmt = (int)entity.components.unit.GetOperatingExpenses();
                }
                if (entity.config.closet != null && entity.config.closet.opx != null)
                {
                    opCostAmt = (int)entity.components.closet.GetUtilitiesOpx();
                }
                if (opCostAmt != 0)
                {
                    opCost.gameObject.SetActive(true);
                    opCost.text = Loc.Get("ui.unitinfo.opx", "x", Loc.Money((Money)opCostAmt));
                }
                // with a zero opex we have no reason to show this.
            }

            var cleanGrp = UIUtil.GetChild(_nameAndInfoModule, "Repair Renovate");
            cleanGrp.SetActive(false);
            if (config.repaircleanbutton)
            {
                if (entity.config.unit != null && entity.config.unit.grimeenabled)
                {
                    cleanGrp.SetActive(true);
                    UIUtil.GetButton(cleanGrp, "Renovate Button").onClick.SetListener(TriggerRenovateUnit);
                    UIUtil.GetTextMesh(cleanGrp, "Description").text = Loc.Get("ui.unitinfo.grimedesc");
                }
            }

            TextMeshProUGUI sat = UIUtil.GetTextMesh(_nameAndInfoModule, "Sat Panel/Satisfaction");
            // With justsatinfobutton alone the text is blanked to " \n " in refresh, which keeps
            // the panel's height and its mouseover without showing values.
            sat.gameObject.SetActive(config.satisfaction || config.justsatinfobutton);
            if (config.satisfaction)
            {
                // Nulling the cached keys forces the first refresh to build the satisfaction text.
                lastHappinessKey = lastHappinessChangeKey = null;
                lastSatReasons = new List<string>();
            }
        }

        void RefreshNameAndInfo(Entity entity, ModuleNameAndInfo config)
        {
            if (config == null || !_nameAndInfoModule.activeSelf)
            {
                return;
            }

            if (config.repaircleanbutton)
            {
                if (entity.config.unit != null && entity.config.unit.grimeenabled)
                {
                    var cleanGrp = UIUtil.GetChild(_nameAndInfoModule, "Repair Renovate");
                    // Grime is checked again on each refresh, so the group appears once the unit
                    // is dirty enough and hides after renovation.
                    var needsCleaning = entity.data.unit.isGrimeEnoughToRenovate;
                    cleanGrp.SetActive(needsCleaning);

                    if (needsCleaning)
                    {
                        // Renovation is offered only when no renovate task for this unit is
                        // pending and a maintenance unit exists; money is checked separately.
                        var renovateChecks = Game.ctx.sim.support.DoesTaskExist(
                            SupportTaskType.TaskRenovate, _eid) == false &&
                            Game.ctx.entityman.UnitExistsByTemplate("support-maintenance");
                        var renovationCost = Game.ctx.sim.support.GetRenovationCost(entity);
                        var playerHasMoney = Game.ctx.sim.player.CanSpend(renovationCost);

                        bool buttonInteractable = renovateChecks && playerHasMoney;
                        UIUtil.GetButton(cleanGrp, "Renovate Button").interactable = buttonInteractable;
                        UIUtil.GetTextMesh(cleanGrp, "Renovate Button/Text").color =
                            buttonInteractable ? Color.white : Color.gray;
                    }
                }
            }

            if (config.justsatinfobutton)
            {
                TextMeshProUGUI sat = UIUtil.GetTextMesh(_nameAndInfoModule, "Sat Panel/Satisfaction");
                sat.text = " \n ";
            }

            if (config.satisfaction)
            {
                TextMeshProUGUI sat = UIUtil.GetTextMesh(_nameAndInfoModule, "Sat Panel/Satisfaction");

                PController satvalue = entity.data.unit.satvalue;

                string happinesskey = HappinessToSpriteKey(satvalue.current);
                string changekey = HappinessMovementToSpriteKey(satvalue.goal - satvalue.current);
                List<string> reasons = FeedbackUtil.PopulateSatisfactionReasons(entity, true);

                // The text is rebuilt only when the face, trend arrow or reason list changes, to
                // avoid per-frame string building.
                if (happinesskey != lastHappinessKey ||
                        changekey != lastHappinessChangeKey ||
                        !ListUtil.ElementsEqual(reasons, lastSatReasons))
                {
                    _sb.Append(Loc.Get("ui.unitinfo.sat"));
                    _sb.Append(" ");
                    _sb.Append(Loc.Get(happinesskey));

                    if (changekey != null)
                    {
                        _sb.Append(" ");
                        _sb.Append(Loc.Get(changekey));
                    }

                    _sb.AppendLine();
                    _sb.AppendLine();

                    foreach (string reason in reasons)
                    {
                        _sb.AppendLine(reason);
                    }

                    // _sb is static and shared; ToStringAndReset leaves it empty for the next use.
                    sat.text = _sb.ToStringAndReset();

                    // cache
                    lastHappinessKey = happinesskey;
                    lastHappinessChangeKey = changekey;
                    lastSatReasons = reasons;
                }
            }
        }

        void TriggerRenovateUnit()
        {
            var entity = GetEntity();
            Money m = Game.ctx.sim.support.GetRenovationCost(entity);
            bool hasMoney = Game.ctx.sim.player.CanSpend(m);
            // Clicking without enough money starts nothing, but the panel still refreshes so the
            // button state catches up.
            if (hasMoney)
            {
                Game.ctx.sim.support.StartRenovate(entity);
                Game.serv.audio.PlayUISFX(UIEffectType.Purchase);
                Game.serv.audio.PlayUISFX(UIEffectType.ButtonClickRenovate);
            }
            RefreshContents();
        }

        void OnNameButtonClick()
        {
            _inputField.ActivateInputField();
        }

        void OnEndEdit(string name)
        {
            string n = _inputField.text;
            // An empty entry keeps the previous name; the field text is read instead of the event
            // argument.
            if (n != string.Empty)
            {
                Entity entity = GetEntity();
                entity.data.unit.instance.SetNameEscaped(n);
            }
        }

        /// <summary>
        /// Thresholds are checked from low to high; a value equal to a threshold falls into the
        /// better face.
        /// </summary>
        public static string HappinessToSpriteKey(float happiness)
        {
            if (happiness < PeepConstants.HappinessBad)
            {
                return "ui.face.mad";
            }
            else if (happiness < PeepConstants.HappinessOk)
            {
                return "ui.face.neutral";
            }
            else if (happiness < PeepConstants.HappinessGood)
            {
                return "ui.face.happy";
            }
            else
            {
                return "ui.face.superhappy";
            }
        }

        /// <summary>
        /// Changes within ±0.01 count as steady and show no arrow, which callers must handle as
        /// null.
        /// </summary>
        public static string HappinessMovementToSpriteKey(float delta)
        {
            if (delta > 0.01)
            {
                return "ui.icon.triangleup";
            }
            else if (delta < -0.01)
            {
                return "ui.icon.triangledown";
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Layout: Workplace Information Module

        // For workplaces, there are some additional things we want to show; the rent paid,
        // the hours the employees work at this location, the number of employees and the option
        // to cycle through them, and the option to dismiss an individual employee.

        void InitWorkplaceInfo(Entity entity, ModuleWorkplaceInfo config)
        {
            if (config == null)
            {
                _workplaceInfoModule.SetActive(false);
                return;
            }

            _workplaceInfoModule.SetActive(true);

            TextMeshProUGUI title = UIUtil.GetTextMesh(_workplaceInfoModule, "Title");
            title.text = Loc.Get("ui.info.workplaceinfo");

            // The slider is hidden first and only re-shown further down once the panel and rent
            // button state are known; moving this call after them changes what ends up visible.
            ShowUnitRentSlider(false); // bizarrely important that this happens before panel then rent button

            GameObject panel = UIUtil.GetChild(_workplaceInfoModule, "Panel");
            panel.SetActive(config.rent);

            if (config.rent)
            {
                // Base rent decides whether the slider applies at all, while the displayed figure
                // below is what is actually paid.
                Money rentPerDay = entity.components.unit.GetRentContractualBase(); // without rent modifier applied
                Money rentPaid = entity.components.unit.GetRentContractualActuallyPaid();

                TextMeshProUGUI rent = UIUtil.GetTextMesh(panel, "Rent");
                rent.text = Loc.Get("ui.unitinfo.rentstatic", "x", Loc.FormatNumber((int)rentPaid));

                Button rentButton = UIUtil.GetButton(panel, "Rent Button");
                rentButton.onClick.SetListener(ToggleUnitRentSlider);
                // A zero base rent means there is no multiplier to adjust, so the slider toggle is
                // hidden.
                rentButton.gameObject.SetActive(rentPerDay != (Money)0); // show the button only if there is a base rent

                if (rentPerDay != (Money)0)
                {
                    // The static flag keeps the slider open or closed across dialogs and units, so
                    // a unit with base rent shows it in the state the player last chose.
                    ShowUnitRentSlider(showRentSlider); // this routine will show the slider if needed
                }
            }

            TextMeshProUGUI hours = UIUtil.GetTextMesh(_workplaceInfoModule, "Work Hours");
            hours.gameObject.SetActive(config.workhours);
            if (config.workhours)
            {
                DailyInterval interval = entity.config.workplace.workhours;
                hours.text = Loc.Get("ui.unitinfo.workhours", "range", Loc.TimeRange(interval.from, interval.to));
            }

            GameObject workerPanel = UIUtil.GetChild(_workplaceInfoModule, "People Panel");
            workerPanel.SetActive(config.numpeople);

            if (config.numpeople)
            {
                TextMeshProUGUI numpeople = UIUtil.GetTextMesh(workerPanel, "People");
                // Workplaces report their configured worker count; otherwise the resident count is
                // used, with 0 when there are no residence data or residents.
                int employees = (entity.config.workplace != null)
                    ? (int)entity.config.workplace.GetWorkerCount()
                    : ((entity.data.residence == null || entity.data.residence.residents == null)
                        ? 0 : entity.data.residence.residents.peeps.Count);
                string numpeoplekey = (entity.config.workplace != null)
                    ? "ui.unitinfo.workers" : "ui.unitinfo.residents";
                numpeople.text = Loc.Get(numpeoplekey, "x", employees);

                Button cycleWorkers = UIUtil.GetButton(workerPanel, "Cycle Workers");
                Button cycleResidents = UIUtil.GetButton(workerPanel, "Cycle Residents");
                cycleWorkers.gameObject.SetActive(false);
                if (config.cycleworkers)
                {
                    if (entity.data.workplace.workers != null) // might be null if we only have a workplace config
                    {
                        cycleWorkers.gameObject.SetActive(true);
                        // The id list is a snapshot taken on show; people who join or leave later
                        // are not reflected until the dialog is reopened.
                        peeps = entity.data.workplace.workers.Select(worker => worker.id).ToList();
                        currentPeep = 0;
                        cycleWorkers.onClick.SetListener(GoToNextPeep);
                    }
                }
                cycleResidents.gameObject.SetActive(false);
                if (config.cycleresidents)
                {
                    if (entity.data.residence.residents != null)
                    {
                        cycleResidents.gameObject.SetActive(true);
                        // If both cycle options are configured, residents replace the worker list,
                        // since peeps is overwritten here.
                        peeps = entity.data.residence.residents.peeps.Select(peep => peep.id).ToList();
                        currentPeep = 0;
                        cycleResidents.onClick.SetListener(GoToNextPeep);
                    }
                }
            }
        }

        void RefreshWorkplaceInfo(Entity entity, ModuleWorkplaceInfo config)
        {
            // do lots of early outs for not having to do lots of work
            if (config == null || !_workplaceInfoModule.activeSelf)
            {
                return;
            }

            /*
                (Excluding hotel rooms, which have a module of their own)
                For rent, always display something, displaying zero rent if that's our
                thing.

                An earlier implementation gated the rent display on whether the player
                was statically set to rent, but subsequently the behavior around celebrity
                acceptance of rent-free residences changed, and it became possible for us
                to not be statically set to rent, but to have a non-zero contractual base
                because of stars accepting our rent-free accommodations. The only way to consistently
                access contractual base that covers all cases of accepting and not accepting free
                rates is to use the panel value that the game already knows something about.
            */

            Money contract = entity.components.unit.GetRentContractualActuallyPaid();
            // lastRent starts at -999 so the first refresh always writes the text and syncs the
            // slider.
            if (contract != lastRent)
            {
                lastRent = contract;
                UIUtil.GetTextMesh(_workplaceInfoModule, "Panel/Rent").text = Loc.Get("ui.unitinfo.rentstatic", "x", contract);
                UpdateRentSlider();
            }
        }

        void GoToNextPeep()
        {
            if (peeps == null || peeps.Count == 0)
            {
                return;
            }
            // Advances before jumping, so the first click goes to the second person; with one
            // person it goes back to index 0.
            currentPeep = (currentPeep + 1) % peeps.Count;
            // Find may not find someone who is gone since the snapshot.
            var entity = Game.ctx.entityman.Find(peeps[currentPeep]);
            if (entity == null)
            {
                return;
            }
            GridPosF pos;
            entity.components.placement.GetFootprintCenter(out pos);
            Game.serv.camera.SetPosition(pos.ToWorldPos(), true, 1.0f);
        }

        void ToggleUnitRentSlider()
        {
            showRentSlider = !showRentSlider;
            ShowUnitRentSlider(showRentSlider);
        }

        void ShowUnitRentSlider(bool show)
        {
            GameObject slider = UIUtil.GetChild(_workplaceInfoModule, "Rent Slider Area");
            if (show)
            {
                slider.SetActive(true);

                // set its texts (the labels)
                UIUtil.GetTextMesh(slider, "Rent Slider/Text Left").text = Loc.Get("ui.unitinfo.rentlabel");
                UIUtil.GetChild(slider, "Rent Slider/Slider").GetComponent<Slider>().onValueChanged.SetListener(OnRentSliderValueChanged);

                UpdateRentSlider();
            }

            else
            {
                slider.SetActive(false);
            }
        }

        void UpdateRentSlider()
        {
            // convert the rent multiplier range 0..2 to the slider's range.
            float realvalue = GetEntity().data.unit.rentmod;
            GameObject rentslider = UIUtil.GetChild(_workplaceInfoModule, "Rent Slider Area/Rent Slider");
            Slider slider = UIUtil.GetChild(rentslider, "Slider").GetComponent<Slider>();
            // The rent multiplier lives in 0..2 and is mapped linearly onto whatever min/max the
            // slider is built with; e.g. with a 0..100 slider, a multiplier of 1.5 sits at 75.
            slider.value = MathUtil.ConvertRange(realvalue, 0f, 2f, slider.minValue, slider.maxValue);
            UIUtil.GetTextMesh(rentslider, "Text Right").text = Loc.Percentage(realvalue);
        }

        void OnRentSliderValueChanged(float newvalue)
        {
            Entity unit = GetEntity();
            GameObject rentslider = UIUtil.GetChild(_workplaceInfoModule, "Rent Slider Area/Rent Slider");
            Slider slider = UIUtil.GetChild(rentslider, "Slider").GetComponent<Slider>();
            // Inverse of the mapping in UpdateRentSlider, so a slider position always maps back to
            // a multiplier in 0..2.
            float rentmod = MathUtil.ConvertRange(newvalue, slider.minValue, slider.maxValue, 0f, 2f);

            // snap to just 100%
            if (Math.Abs(rentmod - 1.0f) < 0.02)
            {
                rentmod = 1f;
            }

            unit.components.unit.SetRentMultiplier(rentmod);
            // Satisfaction and the redraw run a frame later, after the new multiplier has been
            // applied; the closure holds this entity, not whatever is selected next frame.
            TimerUtil.RunNextFrame(() =>
            {
                unit.components.unit.UpdateSatisfaction();
                RefreshContents(); // redraw the rent value on name and info panel
            });
        }

        #endregion

        #region Layout: Variable Rent

        void InitVariableRent(Entity entity, ModuleVariableRent config)
        {
            if (config == null)
            {
                _variableRentModule.SetActive(false);
                return;
            }

            _variableRentModule.SetActive(true);

            TextMeshProUGUI title = UIUtil.GetTextMesh(_variableRentModule, "Title");
            title.text = Loc.Get("ui.info.variablerent");
            // Reset on each show so a newly selected unit with the same figures as the last one
            // still gets its texts written.
            lastRentToday = (Money)(-999);
            lastRentYesterday = (Money)(-999);
            lastCustomersYesterday = (Money)(-999);
            lastRegularCustomers = (Money)(-999);
        }

        void RefreshVariableRent(Entity entity, ModuleVariableRent config)
        {
            // do lots of early outs for not having to do lots of work
            if (config == null || !_variableRentModule.activeSelf)
            {
                return;
            }

            if (entity.data.service.today.revs != lastRentToday)
            {
                TextMeshProUGUI rentToday = UIUtil.GetTextMesh(_variableRentModule, "Rent Today");
                rentToday.text = Loc.Get("ui.unitinfo.revstoday", "amt", Loc.Money(entity.data.service.today.revs));
                lastRentToday = entity.data.service.today.revs;
            }

            if (entity.data.service.yesterday.revs != lastRentYesterday)
            {
                TextMeshProUGUI rentYesterday = UIUtil.GetTextMesh(_variableRentModule, "Rent Yesterday");
                rentYesterday.text = Loc.Get("ui.unitinfo.revsyesterday", "amt", Loc.Money(entity.data.service.yesterday.revs));
                lastRentYesterday = entity.data.service.yesterday.revs;
            }

            // Counts are cast to Money only so they can share the same -999 sentinel as the
            // revenue caches.
            if ((Money)entity.data.service.yesterday.customers != lastCustomersYesterday)
            {
                TextMeshProUGUI customersYesterday = UIUtil.GetTextMesh(_variableRentModule, "Customers Yesterday");
                customersYesterday.text = Loc.Get("ui.unitinfo.customers", "amt", entity.data.service.yesterday.customers);
                lastCustomersYesterday = (Money)entity.data.service.yesterday.customers;
            }

            if ((Money)entity.data.service.today.favoritedby != lastRegularCustomers)
            {
                TextMeshProUGUI regularCustomers = UIUtil.GetTextMesh(_variableRentModule, "Regular Customers");
                regularCustomers.text = Loc.Get("ui.unitinfo.regulars", "amt", entity.data.service.today.favoritedby);
                // The regulars line is hidden when nobody favorites the unit, but the cache is
                // still updated so it is not re-checked every refresh.
                regularCustomers.gameObject.SetActive(entity.data.service.today.favoritedby != 0);
                lastRegularCustomers = (Money)entity.data.service.today.favoritedby;
            }
        }

        #endregion

        #region Layout: Hotel Room

        void InitHotelRoomInfo(Entity entity, ModuleHotelRoomInfo config)
        {
            if (config == null)
            {
                _hotelRoomInfoModule.SetActive(false);
                return;
            }

            _hotelRoomInfoModule.SetActive(true);
            TextMeshProUGUI title = UIUtil.GetTextMesh(_hotelRoomInfoModule, "Title");
            title.text = Loc.Get("ui.unitinfo.hotelroom");

            // Clearing the id forces the next refresh to draw; afterwards the hotel texts are only
            // redrawn when a different room is shown, so rate, cleanliness and booking stay as
            // first drawn while the same room stays open.
            lastHotelRoomId = null;
        }

        void RefreshHotelRoomInfo(Entity entity, ModuleHotelRoomInfo config)
        {
            // lots of exit conditions to avoid unnecessary action
            if (config == null || !_hotelRoomInfoModule.activeSelf)
            {
                return;
            }

            HotelManager.ReservationEntry reservation = Game.ctx.sim.hotel.GetRoomReservationUnsafe(entity);
            // A room without a reservation entry or hotel room component gets nothing drawn and a
            // warning logged on every refresh.
            if (reservation == null || entity.components.hotelroom == null)
            {
                Logger.Warning("Trying to display hotel room info for a non-hotel-room! " + entity.config.template);
                return;
            }

            if (!lastHotelRoomId.HasValue || lastHotelRoomId.Value != entity.id)
            {
                var rate = Game.ctx.sim.hotel.ComputeRoomRate(entity.config.template);
                UIUtil.GetTextMesh(_hotelRoomInfoModule, "Rent").text =
                    Loc.Get("ui.unitinfo.hotelroom.rate",
                    "amt", Loc.Money(rate));

                var isclean = !Game.ctx.sim.hotel.IsRoomDirty(entity);
                string cleanstate = Loc.Get(isclean ? "ui.unitinfo.hotelroom.clean.y" : "ui.unitinfo.hotelroom.clean.n");
                UIUtil.GetTextMesh(_hotelRoomInfoModule, "Housekeeping").text = cleanstate;

                int today = Game.ctx.clock.currentDayNumber;
                // Positive means booked for that many more days, zero means checkout is today,
                // negative means the last booking has passed; e.g. checkout day 12 on day 10 shows
                // booked for 2 days.
                var daystillcheckout = reservation.lastcheckoutday - today;
                string occstate = string.Empty;
                if (daystillcheckout > 0)
                {
                    occstate = Loc.GetPluralized("ui.unitinfo.hotelroom.booked", daystillcheckout, "days", daystillcheckout);
                }
                else if (daystillcheckout == 0)
                {
                    occstate = Loc.Get("ui.unitinfo.hotelroom.notbooked.today");
                }
                else
                {
                    occstate = Loc.Get("ui.unitinfo.hotelroom.notbooked.atall");
                }
                UIUtil.GetTextMesh(_hotelRoomInfoModule, "Occupancy").text = occstate;
            }
        }

        #endregion

        #region Layout: Epillogue

        // These are the things at the bottom of the dialog that we have pretty much the same structure for,
        // but where we have housekeeping logic to decide between multiple options.

        void InitEpilogue(Entity entity, ModuleEpilogue config)
        {
            if (config == null)
            {
                _epillogueModule.SetActive(false);
                return;
            }

            _epillogueModule.SetActive(true);

            RefreshEpilogueText(entity, config);

            // Only the two maintenance templates get the bulk renovate panel;
            // RefreshRenovateButtons checks the same names again.
            bool hasRenovateCheaper = entity.config.template == "support-maintenance" ||
                                      entity.config.template == "support-maintenance-expanded";

            GameObject renovatePanel = UIUtil.GetChild(_epillogueModule, "Repair");
            renovatePanel.SetActive(false);
            if (config.mayberenovate)
            {
                if (hasRenovateCheaper)
                {
                    renovatePanel.SetActive(true);
                    RefreshRenovateButtons(entity);
                }
            }

            Button evictButton = UIUtil.GetButton(_epillogueModule, "Panel/Evict Button");
            evictButton.gameObject.SetActive(config.evictbutton);
            if (config.evictbutton)
            {
                evictButton.onClick.SetListener(OnEvictButton);
            }

            Button relocateButton = UIUtil.GetButton(_epillogueModule, "Panel/Relocate Button");
            // Relocation requires the evict button, a relocation config, and a unit whose removal
            // is never blocked.
            bool showReloc =
                config.evictbutton && entity.config.unit.relocation != null &&
                entity.config.placement.blockremove == BlockRemoveTest.Never;
            relocateButton.gameObject.SetActive(showReloc);
            if (showReloc)
            {
                relocateButton.interactable = RelocationConfig.CanBuyAndReqsPass(entity);
                relocateButton.onClick.SetListener(OnRelocateButton);
                string label = Loc.Get("ui.unitinfo.reloc.button");
                var mesh = UIUtil.GetButtonTextMesh(relocateButton);
                // When the relocation cannot be bought or requirements fail, the label is grayed
                // as well as disabled.
                mesh.text = TextUtil.ColorifyTextMesh(label, "808080FF", !relocateButton.interactable);
            }

            Button adaButton = UIUtil.GetButton(_epillogueModule, "Panel/Ada Button");
            adaButton.gameObject.SetActive(config.adabutton);
            if (config.adabutton)
            {
                adaButton.onClick.SetListener(OnAdaButton);
            }

            TextMeshProUGUI breakage = UIUtil.GetTextMesh(_epillogueModule, "Breakage");
            breakage.gameObject.SetActive(config.breakagetext);
            if (config.breakagetext)
            {
                breakage.text = Loc.Get("ui.unitinfo.broken");
            }
        }

        void RefreshEpilogueText(Entity entity, ModuleEpilogue config)
        {
            // Pieces are appended in a fixed order: residence, event space, collector, dock,
            // meter, trash.
            StringBuilder sb = StringBuilderPool.Instance.Allocate();

            if (entity.components.residence != null)
            {
                sb.Append(FindResidenceInfo(entity));
            }

            if (entity.components.eventspace != null)
            {
                sb.Append(FindEventSpaceInfo(entity));
            }

            if (entity.components.collector != null)
            {
                sb.Append(FindCollectorInfo(entity));
            }

            if (entity.components.dock != null)
            {
                sb.Append(FindDockInfo(entity));
            }

            // Note: meters are utility producers that don't have the AffectsUtilities tag,
            // and so fail to show up on the utility-producing buildnumbers.
            // This shows general utilities; specific utilities like refineries and condensers have their own
            if (config.utilityprovided && entity.config.closet.IsMeter())
            {
                sb.Append(FindMeterInfo(entity));
            }

            if (entity.components.trash != null)
            {
                sb.Append(FindTrashInfo(entity));
            }

            // label
            string text = StringBuilderPool.Instance.ProduceValueAndFree(sb);
            TextMeshProUGUI obj = UIUtil.GetTextMesh(_epillogueModule, "Other Text");
            obj.text = text;
            // The text object is hidden when no piece added anything.
            obj.gameObject.SetActive(text != string.Empty);
        }

        string FindMeterInfo(Entity entity)
        {
            var sb = StringBuilderPool.Instance.Allocate();
            // The pooled builder from the line above is not freed on this early return.
            if (entity.config.closet.provides.Count < 1) { return string.Empty; }
            UtilityProvidedPair produced = entity.config.closet.provides[0];
            RangeType type = produced.type;

            sb.AppendLine(Loc.Get("ui.unitinfo.utilprod"));
            sb.AppendLine(Loc.Get("ui.unitinfo.iconentry",
                "icon", Loc.UtilityIcon(type),
                "name", Loc.UtilityName(type),
                "amt", produced.ComputeProvides(entity)));
            
            float available = Game.ctx.sim.infra.stats.GetAvailable(type);
            float needed = Game.ctx.sim.infra.stats.GetNeeded(type);
            // Demand divided by supply, with 0 when there is no supply; e.g. 30 needed of 40
            // available shows 75%.
            float percent = (available != 0) ? ((float)needed) / ((float)available) : 0f;

            sb.AppendLine();
            sb.AppendLine(Loc.Get("ui.unitinfo.utilstats"));
            sb.AppendLine(Loc.Get("ui.unitinfo.utiltot",
                "icon", Loc.UtilityIcon(type),
                "amt", TextUtil.FormatAsIntOrWithPrecision(available, 1)));
            sb.AppendLine(Loc.Get("ui.unitinfo.utildem",
                "icon", Loc.UtilityIcon(type),
                "amt", TextUtil.FormatAsIntOrWithPrecision(needed, 1)));
            sb.AppendLine(Loc.Get("ui.unitinfo.utilcap", 
                "icon", Loc.UtilityIcon(type),
                "percent", Loc.Percentage(percent)));

            return StringBuilderPool.Instance.ProduceValueAndFree(sb);
        }

        string FindResidenceInfo(Entity entity)
        {
            if (!entity.components.residence.HasResidents)
            {
                // This string is used as it is, with no bullet.
                return Loc.Get("ui.unitinfo.reswaiting"); // musn't conditionally add a bullet to this
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns -1 unless the space is dirty and being cleaned; otherwise whole hours left,
        /// rounded down and never below 0. RefreshEpilogue uses this value to decide when to
        /// rebuild the text.
        /// </summary>
        int FindEventSpaceCleanupTimeLeft(Entity entity)
        {
            int remaining = -1;
            if (entity != null && entity.components.eventspace != null)
            {
                EventSpaceComponent.State state = entity.components.eventspace.GetCurrentState();
                if (state == EventSpaceComponent.State.Dirty &&
                    Game.ctx.sim.eventspaces.data.IsEventSpaceWorkedOn(entity.id))
                {
                    float ends = Game.ctx.sim.eventspaces.data.FindEventSpaceWorkedOnEndTime(entity.id);
                    remaining =
                         (int)Math.Max(0, Math.Floor((ends - Game.ctx.clock.elapsedSimSeconds) / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR));
                }
            }
            return remaining;
        }

        string FindEventSpaceInfo(Entity entity)
        {
            PerformerRecord record = Game.ctx.sim.eventspaces.FindRecordForEventSpace(entity);
            if (record == null)
            {
                EventSpaceComponent.State state = entity.components.eventspace.GetCurrentState();
                if (state != EventSpaceComponent.State.Dirty)
                {
                    return Loc.Get("ui.unitinfo.eventspace.available");
                }

                string stateDesc = Loc.Get("ui.unitinfo.eventspace.dirty");
                string timeDesc;
                if (Game.ctx.sim.eventspaces.data.IsEventSpaceWorkedOn(entity.id))
                {
                    float ends = Game.ctx.sim.eventspaces.data.FindEventSpaceWorkedOnEndTime(entity.id);
                    // e.g. 2.7 sim hours left shows 2; a passed end time shows 0 rather than a
                    // negative count.
                    int hoursLeft = (int) Math.Max(0,
                        Math.Floor((ends - Game.ctx.clock.elapsedSimSeconds) /
                                   GameClock.SIM_SECONDS_PER_CALENDAR_HOUR));
                    timeDesc = Loc.GetPluralized("ui.unitinfo.eventspace.cleantime", hoursLeft, "hours", hoursLeft);
                }
                else
                {
                    timeDesc = Loc.Get("ui.unitinfo.eventspace.noservice");
                }

                return stateDesc + "\n\n" + timeDesc;
            }

            // booked then.
            PerformerDef def = record.def;

            // Start and end are taken as hours of the day, so an event that starts at 22 and runs
            // 4 hours shows 22 to 2.
            float eventdayStart = def.eventstarthour % 24;
            float eventdayEnds = (def.eventstarthour + def.eventlengthhours) % 24;
            // An event day in the past is clamped to 0 days away.
            int daysAway = Math.Max(0, record.eventday - Game.ctx.clock.currentDayNumber);
            string timeRange = Loc.TimeRange(eventdayStart, eventdayEnds);
            string eventday = Loc.GetPluralized("ui.unitinfo.eventspace.scheduledday", daysAway,
                "num", daysAway, "time", timeRange);
            return
                Loc.Get("ui.unitinfo.eventspace.nameline", "name", record.name, "desc", record.category, "eventday", eventday);
        }

        string FindDockInfo(Entity entity)
        {
            DockComponent dock = entity.components.dock;
            // A consuming dock lists what it needs; a providing dock lists its bays as total,
            // occupied and free.
            if (dock.config.action == DockConfig.Action.Consumes)
            {
                switch (dock.config.type)
                {
                    case DockConfig.Type.Storage:
                        return Loc.GetPluralized("ui.unitinfo.needbays", dock.config.amount, "amt", dock.config.amount);
                    case DockConfig.Type.Custodian:
                        return Loc.Get("ui.unitinfo.needcustodian");
                    case DockConfig.Type.Antennae:
                        return Loc.GetPluralized("ui.unitinfo.needantennae", dock.config.amount, "amt", dock.config.amount);
                    case DockConfig.Type.Satellites:
                        return Loc.GetPluralized("ui.unitinfo.needsatellites", dock.config.amount, "amt", dock.config.amount);
                    case DockConfig.Type.Parking:
                        return Loc.GetPluralized("ui.unitinfo.needparking", dock.config.amount, "amt", dock.config.amount);
                    default:
                        return Loc.Get("ui.unitinfo.needcustodian");
                }
            }

            string loc = string.Empty;
            switch (dock.config.type)
            {
                case DockConfig.Type.Storage:
                    loc = "ui.unitinfo.docks";
                    break;
                case DockConfig.Type.Custodian:
                    loc = "ui.unitinfo.custodian";
                    break;
                case DockConfig.Type.Antennae:
                    loc = "ui.unitinfo.antennae";
                    break;
                case DockConfig.Type.Satellites:
                    loc = "ui.unitinfo.satellites";
                    break;
                case DockConfig.Type.Parking:
                    loc = "ui.unitinfo.parking";
                    break;
                default:
                    loc = "ui.unitinfo.custodian";
                    break;
            }
            
            return Loc.Get(loc,
                "total", dock.providerBaysTotal,
                "occ", dock.providerBaysClaimed,
                "avail", dock.providerBaysTotal - dock.providerBaysClaimed);
        }

        string FindCollectorInfo(Entity entity)
        {
            CollectorComponent collector = entity.components.collector;
            CollectorConfig config = entity.config.collector;
            StringBuilder sb = StringBuilderPool.Instance.Allocate();

            bool iscollectTrash = config.item == TrashType.Trash;
            string collectionTypeLoc = iscollectTrash ? "ui.unitinfo.trash" : "ui.unitinfo.recycle";
            sb.AppendLine(Loc.Get(collectionTypeLoc, "percent", Loc.Percentage(collector.fractionOccupied)));

            if (config.type == CollectorConfig.UnitType.Destroyer)
            {
                sb.AppendLine(Loc.Get("ui.unitinfo.collection", "hour", Loc.TimeFromHourOfDay(config.destroytime)));
            }

            if (config.type == CollectorConfig.UnitType.Compactor)
            {
                // A compactor with no destroyer to send to gets an error line added.
                Entity candestroyer = entity.components.collector.FindNextAvailableDestroyer();
                if (candestroyer == null)
                {
                    sb.AppendLine();
                    string msg = iscollectTrash ? "ui.unitinfo.trasherror" : "ui.unitinfo.recycleerror"; 
                    sb.AppendLine(Loc.Get(msg));
                }
            }

            return StringBuilderPool.Instance.ProduceValueAndFree(sb);
        }

        string FindTrashInfo(Entity entity)
        {
            StringBuilder sb = StringBuilderPool.Instance.Allocate();

            sb.AppendLine(Loc.Get("ui.unitinfo.rubble.desc"));

            // Is this rubble from an eviction?
            MoveOutUnitRecord evicted = Game.ctx.sim.moveins.stats.FindByRubbleId(entity.id);
            if (evicted != null)
            {
                sb.AppendLine();
                sb.AppendLine(Loc.Get("ui.unitinfo.rubble.tenant", "name", evicted.name));
                if (evicted.reasons.Count > 0) // sim knows why, list the reasons
                {
                    sb.AppendLine();
                    sb.AppendLine(Loc.Get("ui.unitinfo.rubble.reasons"));
                    foreach (string reason in evicted.reasons)
                    {
                        sb.AppendLine(reason);
                    }
                }
            }

            return StringBuilderPool.Instance.ProduceValueAndFree(sb);
        }

        void RefreshRenovateButtons(Entity entity)
        {
            bool isLightRenovate = entity.config.template == "support-maintenance";
            bool isHeavyRenovate = entity.config.template == "support-maintenance-expanded";
            if (!isLightRenovate && !isHeavyRenovate)
            {
                return;
            }

            GameObject renovatePanel = UIUtil.GetChild(_epillogueModule, "Repair");
            UIUtil.GetTextMesh(renovatePanel, "Label").text = Loc.Get("ui.unitinfo.ren.title");

            SetUpRenovateButton(renovatePanel, "Offices", "ui.unitinfo.ren.off",
                SupportTaskManager.RenovationTargetType.Offices);
            SetUpRenovateButton(renovatePanel, "Restaurants", "ui.unitinfo.ren.rest",
                    SupportTaskManager.RenovationTargetType.Restaurants);
            SetUpRenovateButton(renovatePanel, "Retail", "ui.unitinfo.ren.ret",
                    SupportTaskManager.RenovationTargetType.Retail);
            SetUpRenovateButton(renovatePanel, "Apartments", "ui.unitinfo.ren.apts",
                    SupportTaskManager.RenovationTargetType.Apartments);

            // Add Hotel button, enabled depending on whether the EP is enabled.
            SetUpRenovateButton(renovatePanel, "Hotel Rooms", "ui.unitinfo.ren.hotelrooms",
                SupportTaskManager.RenovationTargetType.HotelRooms, Game.settings.isEP1Enabled());

            // Add All button.
            SetUpRenovateButton(renovatePanel, "Everything", "ui.unitinfo.ren.all",
                    SupportTaskManager.RenovationTargetType.All);

            Toggle autorenovate = UIUtil.GetChild(renovatePanel, "Automate").GetComponent<Toggle>();

            if (isHeavyRenovate)
            {
                autorenovate.gameObject.SetActive(true);
                // Only the expanded maintenance unit offers the automatic renovation toggle; it
                // reflects the global setting.
                autorenovate.isOn = Game.ctx.sim.support.data.autorenovate;
                autorenovate.onValueChanged.SetListener(OnAutomateChange);
            }
            else
            {
                autorenovate.gameObject.SetActive(false);
            }
        }

        void OnAutomateChange(bool value)
        {
            Game.ctx.sim.support.SetAutoRenovate(value);
        }

        void SetUpRenovateButton(GameObject parent, string child, string lockey, 
            SupportTaskManager.RenovationTargetType type, bool show = true)
        {
            var button = UIUtil.GetChild(parent, child);
            button.SetActive(show);
            if (!show) { return; }

            var mybutton = UIUtil.GetButton(button, "Button");

            Money m;
            // The ids fill the shared static tmp_eids list, so they are copied below before any
            // later call reuses it.
            Game.ctx.sim.support.CountNeedingRenovation(type, out m, ref tmp_eids);
            int number = tmp_eids.Count;
            // The button is active only with at least one target and enough money for the total
            // cost.
            bool hasMoney = number > 0 && Game.ctx.sim.player.CanSpend(m);
            string mstr = Loc.Money(m);

            UIUtil.GetTextMesh(button, "Label").text = Loc.GetPluralized(lockey, number, "num", number);
            UIUtil.GetButtonTextMesh(mybutton).text = hasMoney ? mstr : TextUtil.ColorifyTextMesh(mstr, "808080FF");
            mybutton.interactable = mybutton.enabled = hasMoney;

            // Old listeners are cleared first so a button with nothing to renovate does nothing
            // when clicked.
            mybutton.onClick.RemoveAllListeners();
            if (number > 0)
            {
                List<int> copy = new List<int>(tmp_eids);
                mybutton.onClick.SetListener(
                    () => {
                        Game.ctx.sim.support.StartRenovate(type, copy);
                        Game.serv.audio.PlayUISFX(UIEffectType.Purchase);
                        Game.serv.audio.PlayUISFX(UIEffectType.ButtonClickRenovate);
                        // Redrawn after starting so counts and costs reflect the units now being
                        // renovated.
                        RefreshRenovateButtons(GetEntity());
                    }
                );
            }
        }


        void RefreshEpilogue(Entity entity, ModuleEpilogue config)
        {
            if (config == null || _epillogueModule == null)
            {
                return;
            }

            TextMeshProUGUI breakage = UIUtil.GetTextMesh(_epillogueModule, "Breakage");
            breakage.gameObject.SetActive(false);
            if (config.breakagetext)
            {
                // The breakage text follows the live broken state on each refresh.
                breakage.gameObject.SetActive(entity.components.placement.IsBroken);
            }

            // The event text is rebuilt only when the whole-hour cleanup countdown changes, not on
            // every refresh.
            int timeleft = FindEventSpaceCleanupTimeLeft(entity);
            if (timeleft != _cleanupHoursLeft)
            {
                _cleanupHoursLeft = timeleft;
                RefreshEpilogueText(entity, config);
            }
        }

        #endregion

    }
}
