using UnityEngine;
using UnityEngine.UI;
using Game.Util;
using Game.Services;
using Game.Session.Entities;
using System;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Board;
using Game.Services.Input;
using System.Linq;
using System.Collections.Generic;
using MideTra.AI;
using Game.AI;
using Game.AI.Actions;
using Game.Session.Entities.Components;
using System.Text;

namespace Game.UI.Session.InfoDialogs
{
    /// <summary>
    /// Info panel for one person that takes keyboard focus while the name field is being edited.
    /// </summary>
    public class PeepInfoDialog : EntityInfoDialog, IKeyboardHandler
    {
        private CapturingKeyboardHandler _keyhandler;
        private InputField _inputField;
        private int _animindex = -1;
        private StringBuilder _sb = new StringBuilder();

        public PeepInfoDialog() : base(true, false)
        {

        }

        public KeyboardHandler GetKeyHandler() 
        { 
            return _keyhandler; 
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.InfoPeeps, UIUtil.FindCanvas(), 0, 0);
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetTextMesh(_go, "Panel/Satisfaction").text = Loc.Get("ui.unitinfo.sat");

            _inputField = UIUtil.GetUIComp<InputField>(_go, "Name/Text");
            _inputField.onEndEdit.AddListener(OnEndEdit);
            _inputField.text = "...";
            // The handler takes keys only while the name field has focus, so other shortcuts still
            // work the rest of the time.
            _keyhandler = new CapturingKeyboardHandler(()=>_inputField.isFocused);

            UIUtil.GetButton(_go, "Close Button").onClick.AddListener(Hide);
            UIUtil.GetButton(_go, "Name/Button").onClick.AddListener(OnNameButtonClick);
            UIUtil.GetButton(_go, "Location/Button").onClick.AddListener(OnLocationClick);

            if (Game.serv.globals.settings.cheats.debuganims)
            {
                UIUtil.GetButton(_go, "Debug/Animation").onClick.AddListener(OnAnimClick);
                UIUtil.GetButton(_go, "Debug/Play").onClick.AddListener(OnPlayClick);
                UIUtil.GetButton(_go, "Debug/Gender").onClick.AddListener(OnGenderClick);
                UIUtil.GetTextMesh(_go, "Debug/Gender/Text").text = GetEntity().data.peep.gender.ToString();

                UIUtil.GetChild(_go, "Debug").SetActive(true);
            }
            else
            {
                UIUtil.GetChild(_go, "Debug").SetActive(false);
            }

            // put this on the root so that the dialog follows the peep on screen
            PeepInfoMoveTrigger pimt = _go.AddComponent<PeepInfoMoveTrigger>();
            pimt.peepinfo = this;

            Entity peep = GetEntity();
            _inputField.text = peep.data.peep.name;

            // Paired with RemoveHandler in ReleaseContents, which runs when the game object is
            // released.
            Game.serv.keyboard.PushHandler(this);
        }

        protected override void ReleaseGameObject()
        {
            ReleaseContents();

            _keyhandler.Reset();
            _keyhandler = null;
            _inputField = null;
            UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Name/Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Location/Button").onClick.RemoveAllListeners();
            // The object lasts to the end of the frame, but the dialog lets go of it now, so the
            // trigger that follows the peep stops now.
            _go.GetComponent<PeepInfoMoveTrigger>().enabled = false;
        }

        protected void ReleaseContents()
        {
            Game.serv.keyboard.RemoveHandler(this);
        }

        public override void OnShow()
        {
            base.OnShow();

            // play a voice clip matching the peep's mood
            Entity peep = GetEntity();
            float happiness = peep.data.peep.happiness.current;
            // Happiness at exactly the bad threshold still counts as a good mood for the voice
            // clip.
            bool goodmood = happiness >= PeepConstants.HappinessBad;
            Game.serv.audio.PlayCharacterSFX(peep, goodmood);
        }

        private void OnLocationClick()
        {
            Entity peep = GetEntity();
            if (peep.data.peep.workid != 0 && peep.data.peep.homeid != 0) Logger.Warning("Peep works and lives in the building, this is not yet supported by the peep info dialog");

            // When both ids are set the workplace wins; the warning above notes that case.
            Entity target = peep.data.peep.workid != 0
                ? Game.ctx.entityman.Find(peep.data.peep.workid)
                : Game.ctx.entityman.Find(peep.data.peep.homeid);
            if (target == null) return;

            GridPosF footprintcenter;
            target.components.placement.GetFootprintCenter(out footprintcenter, false);
            Vector2 worldpos = footprintcenter.ToWorldPos();
            // Dropping the fraction snaps the camera target to whole units.
            worldpos = new Vector2((int)worldpos.x, (int)worldpos.y); // match floor when clicking on button... otherwise gets 1/2 pixel off from floor and signpost. Lame.
            Game.serv.camera.SetPosition(worldpos, true, 1.0f);
        }

        protected override void RefreshContents()
        {
            Entity peep = GetEntity();
            if (peep == null) return;

            if (peep.data.peep.workid != 0 && peep.data.peep.homeid != 0) Logger.Warning("Peep works and lives in the building, this is not yet supported by the peep info dialog");

            if (peep.data.peep.workid == 0 && peep.data.peep.homeid == 0)
            {
                UIUtil.GetTextMesh(_go, "Location/Contents").text = Loc.Get("ui.peep.visitor");
                // The visitor branch hides the jump button; the other branches show it again.
                UIUtil.GetButton(_go, "Location/Button").gameObject.SetActive(false);
            }
            else if (peep.data.peep.workid != 0)
            {
                UIUtil.GetTextMesh(_go, "Location/Contents").text = Loc.Get("ui.peep.workplace", "place", GetHomeOrWorkName(peep.data.peep.workid));
                UIUtil.GetButton(_go, "Location/Button").gameObject.SetActive(true);
            }
            else
            {
                UIUtil.GetTextMesh(_go, "Location/Contents").text = Loc.Get("ui.peep.liveplace", "place", GetHomeOrWorkName(peep.data.peep.homeid));
                UIUtil.GetButton(_go, "Location/Button").gameObject.SetActive(true);
            }

            // thought
            UIUtil.GetTextMesh(_go, "Panel/Thought").text = "\"" + PeepData.GetLastThought(peep) + "\"";

            var happiness = peep.data.peep.happiness;
            _sb.Append(Loc.Get("ui.peep.happiness"));
            _sb.Append(" ");
            _sb.Append(Loc.Get(UnitInfoDialog.HappinessToSpriteKey(happiness.current)));
            UIUtil.GetTextMesh(_go, "Panel/Satisfaction").text = _sb.ToStringAndReset();
        }

        public void UpdateScreenPos()
        {
            // The lower bound of 0.1 avoids dividing by zero and caps the scale at 10 times.
            float scale = 1.0f / Mathf.Max(0.1f, Game.serv.dialogs.GetUIScaleFactor());

            Entity peep = GetEntity();
            var pos = (Vector2)peep.components.sprite.GetAnimationTopPosition();
            // Raises the anchor 10 units above the top of the animation so the panel sits over the
            // person's head.
            pos.y += 10;
            var screenpos = Game.serv.camera.main.WorldToScreenPoint(pos);
            screenpos.Scale(new Vector3(scale, scale, 1.0f));
            _go.GetComponent<RectTransform>().anchoredPosition = new Vector2((int)screenpos.x, (int)screenpos.y);
        }

        protected string GetHomeOrWorkName(int id)
        {
            // Zero or negative ids and entities not found both read as off-site.
            var w = id <= 0 ? null : Game.ctx.entityman.Find(id);
            if (w == null) return Loc.Get("ui.peep.offsite");

            if (w.data.unit != null && w.data.unit.instance != null) return w.data.unit.instance.name;
            if (w.config.unit != null && w.config.unit.locname != null) return Loc.Get(w.config.unit.locname); // fallback for SimObject not yet exist
            return "?";
        }

        protected string GetFavs(Entity peep)
        {
            string[] n = peep.data.peep.faves.ids.Values.Where(id => id != 0).Select(id =>
            {
                var fav = Game.ctx.entityman.Find(id);
                return fav.data.unit.instance.name;
            }).ToArray();
            
            return n.Length == 0 ? Loc.Get("ui.peep.none") : string.Join("\n", n);
        }

        private void OnNameButtonClick()
        {
            _inputField.ActivateInputField(); // focus
        }

        private void OnEndEdit(string name)
        {
            if (_inputField == null) return;
            string newname = _inputField.text;
            // An empty name is ignored; the panel is still refreshed and shows the stored name
            // again.
            if (newname != String.Empty)
            {
                Entity peep = GetEntity();
                if (peep != null && peep.data.peep.name != newname)
                {
                    peep.data.peep.SetNameEscaped(newname);
                }
            }
            RefreshContents();
        }

        private void OnGenderClick()
        {
            Entity peep = GetEntity();

            Gender g = peep.data.peep.gender;
            peep.data.peep.gender = g == Gender.F ? Gender.M : Gender.F;
            UIUtil.GetTextMesh(_go, "Debug/Gender/Text").text = peep.data.peep.gender.ToString();

            // _animindex starts at -1, so before the animation button is pressed there is no pose
            // to show.
            if (_animindex < 0) return;
            PeepAnim anim = (PeepAnim)_animindex;
            string aname = PeepComponent.FindAnimation(peep.data.peep.gender, anim);
            UIUtil.GetTextMesh(_go, "Debug/Animation/Text").text = aname;

            OnPlayClick();
        }

        private void OnAnimClick()
        {
            Entity peep = GetEntity();
            int last = Enum.GetNames(typeof(PeepAnim)).Length;
            // Wraps around through every PeepAnim value, assuming they run from zero without gaps.
            _animindex = (_animindex + 1) % last;

            PeepAnim anim = (PeepAnim)_animindex;
            string aname = PeepComponent.FindAnimation(peep.data.peep.gender, anim);
            UIUtil.GetTextMesh(_go, "Debug/Animation/Text").text = aname;
        }

        private void OnPlayClick()
        {
            Entity peep = GetEntity();
            if (_animindex < 0) return;

            PeepAnim anim = (PeepAnim)_animindex;

            GameScript pose = new GameScript(new List<MideTra.AI.Action> {
                new ActionSetAnimation() { name = anim, forcerestart = true },
                new ActionPause() { simseconds = 10.0f }
            });
            // Stops the current script first so the pose plays now, holding for 10 sim seconds.
            peep.components.script.Abort(false);
            peep.components.script.AddScript(pose);
        }
    }

    public class PeepInfoMoveTrigger : MonoBehaviour
    {
        public PeepInfoDialog peepinfo;

        public void Start()
        {
            peepinfo.UpdateScreenPos();
        }

        public void Update()
        {
            peepinfo.UpdateScreenPos();
        }
    }
}
