using System.Collections.Generic;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Quests;
using Game.Services;
using Game.Util;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.HUD
{
    /// <summary>
    /// One message in the ticker stack. timeleft counts down in real time, and at zero or below the
    /// panel removes it. Quest entries use +Infinity so they never expire.
    /// </summary>
    public abstract class TickerEntry : System.IComparable<TickerEntry>
    {
        public GameObject go;
        public TickerPanel panel;
        public float enqtime;
        public float deqtime;
        public float timeleft;
        public bool ispersistent;

        /// <summary>
        /// Pass float.PositiveInfinity for an entry that should never time out.
        /// </summary>
        public TickerEntry(float maxageseconds)
        {
            timeleft = maxageseconds;
        }

        protected abstract GameObject CreateGameObject(GameObject container);
        protected abstract void InitializeGameObject();
        protected abstract void ReleaseGameObject();

        protected virtual GameObject DestroyGameObject()
        {
            go.transform.SetParent(null);
            Object.Destroy(go);
            return null;
        }

        /// <summary>
        /// Called by TickerPanel.Add before the entry is positioned. go does not exist until then,
        /// so nothing may touch go earlier.
        /// </summary>
        public virtual void BeforeTweeningIn(TickerPanel panel)
        {
            this.panel = panel;
            go = CreateGameObject(panel.container);
            enqtime = Time.timeSinceLevelLoad;
            InitializeGameObject();
        }

        /// <summary>
        /// Runs when the slide-out tween finishes, or at once on shutdown. Clearing panel makes
        /// OnScreen false.
        /// </summary>
        public virtual void AfterTweeningOut()
        {
            ReleaseGameObject();
            go = DestroyGameObject();
            panel = null;
            deqtime = Time.timeSinceLevelLoad;
        }

        public bool OnScreen { get { return panel != null; } }

        /// <summary>
        /// Sort order, top first: entries that never expire, then the shortest time left. Equal
        /// times order by enqueue time, so two infinite entries keep arrival order. Infinity equals
        /// Infinity, so the equal-time branch must run before the infinity checks.
        /// </summary>
        public int  CompareTo(TickerEntry other)
        {
            if (timeleft == other.timeleft) {
                if (enqtime < other.enqtime) return -1;
                if (enqtime > other.enqtime) return 1;
                return 0;
            }
            if (float.IsPositiveInfinity(timeleft)) return -1;
            if (float.IsPositiveInfinity(other.timeleft)) return 1;
            if (timeleft < other.timeleft) return -1;
            if (timeleft > other.timeleft) return 1;
            return 0;
        }
    }

    public class TickerEntryText : TickerEntry
    {
        public static readonly string ICON_INFO = "ticker.icon.info";
        public static readonly string ICON_CONTRACT = "ticker.icon.contract";
        public static readonly string ICON_BULLDOZER = "ticker.icon.bulldozer";
        public static readonly string ICON_PRESTIGE = "ticker.icon.prestige";

        public TickerEntryText(string text, float seconds) : this(ICON_INFO, text, null, seconds)
        {
        }

        public TickerEntryText(string iconkey, string text, System.Action callback, float seconds) : base(seconds)
        {
            this.iconkey = iconkey;
            this.text = text;
            this.callback = callback;
        }

        public string iconkey { get; protected set; }
        public string text { get; protected set; }
        public System.Action callback { get; protected set; }

        protected override GameObject CreateGameObject(GameObject container)
        {
            return UIUtil.MakeUIPrefab(UIPrefab.TickerEntryText, container);
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetButton(go, "Close").onClick.SetListener(OnClose);
            UIUtil.GetTextMesh(go, "Icon").text = Loc.Get(iconkey);
            UIUtil.GetTextMesh(go, "Text").text = text;

            var okbutton = UIUtil.GetButton(go, "Ok Button");
            if (callback == null) {
                okbutton.gameObject.SetActive(false);
            } else {
                UIUtil.GetButtonTextMesh(okbutton).text = Loc.Get("button.examine");
                okbutton.gameObject.SetActive(true);
                okbutton.onClick.SetListener(() => callback());
            }
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(go, "Close").onClick.RemoveAllListeners();
            UIUtil.GetButton(go, "Ok Button").onClick.RemoveAllListeners();
            // The root Button listeners are cleared too, although this class never adds one
            // itself.
            go.GetComponent<Button>().onClick.RemoveAllListeners();
            // Dropping the callback releases whatever it captured once the entry leaves the
            // screen.
            callback = null;
        }

        private void OnClose()
        {
            Game.ctx.hud.tickers.Remove(this);
        }
    }

    public class TickerEntryQuest : TickerEntry
    {
        protected string _title;
        protected string _questid;

        /// <summary>
        /// Never expires; it goes only when the quest completes or is cancelled, or when closed.
        /// </summary>
        public TickerEntryQuest(QuestDefinition def) : base(float.PositiveInfinity)
        {
            _title = Loc.Get(def.locname);
            _questid = def.id;
        }

        protected override GameObject CreateGameObject(GameObject container)
        {
            return UIUtil.MakeUIPrefab(UIPrefab.TickerEntryQuest, container);
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetTextMesh(go, "Title").text = _title;
            UIUtil.GetTextMesh(go, "Text").text = string.Empty;
            go.GetComponent<Button>().onClick.SetListener(Game.ctx.hud.quests.Toggle);

            // These handlers are registered on every show and must be removed in
            // ReleaseGameObject, or a destroyed entry would keep reacting to quest events.
            Game.ctx.quest.onQuestComplete.Add(OnQuestComplete);
            Game.ctx.quest.onQuestCancel.Add(OnQuestCancel);
            Game.ctx.quest.onQuestProgress.Add(OnQuestProgress);

            // Assumes the quest is still active when the entry is shown; RefreshContents reads
            // record.goalids without a null check.
            RefreshContents(Game.ctx.quest.FindActiveQuestUnsafe(_questid));
        }

        protected override void ReleaseGameObject()
        {
            Game.ctx.quest.onQuestComplete.Remove(OnQuestComplete);
            Game.ctx.quest.onQuestCancel.Remove(OnQuestCancel);
            Game.ctx.quest.onQuestProgress.Remove(OnQuestProgress);
            go.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        private void OnClose()
        {
            Game.ctx.hud.tickers.Remove(this);
        }

        private void OnQuestComplete(QuestCompletedRecord record)
        {
            if (record.id == _questid) Game.ctx.hud.tickers.Remove(this);
        }

        private void OnQuestCancel(QuestActiveRecord record)
        {
            if (record.id == _questid) Game.ctx.hud.tickers.Remove(this);
        }

        private void OnQuestProgress(QuestActiveRecord record)
        {
            if (record.id == _questid) RefreshContents(record);
        }

        private void RefreshContents(QuestActiveRecord record)
        {
            foreach (var goalid in record.goalids) Game.ctx.goal.ProduceGoalDescription(goalid, sb);
            UIUtil.GetTextMesh(go, "Text").text = sb.ToStringAndReset();
        }

        /// <summary>
        /// Shared across all quest entries; ToStringAndReset empties it after each use, so
        /// refreshes must not nest.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
    }

    public class TickerPanel : BaseDialog
    {
        private List<TickerEntry> _entries;

        public TickerPanel() : base(true)
        {
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.TickerPanel, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            Game.ctx.clock.onRealTick.Add(OnClockTick);
            _go.AddComponent<TickerUpdateComponent>();

            _entries = new List<TickerEntry>();
            Game.serv.log.ShowWaiting(this);
        }

        /// <summary>
        /// Removes in shutdown mode, from the end, so each entry is destroyed at once without
        /// starting tweens on objects being torn down.
        /// </summary>
        protected override void ReleaseGameObject()
        {
            while (_entries.Count > 0) Remove(_entries[_entries.Count-1], true);
            _entries = null;

            Game.ctx.clock.onRealTick.Remove(OnClockTick);
        }

        public GameObject container { get { return _go; } }

        public int count { get { return _entries.Count; } }

        public List<TickerEntry> GetTickersUnsafe() { return _entries; }

        /// <summary>
        /// The new entry starts one panel-width to the right, at the y it will get after sorting.
        /// Each y is the negative sum of heights down to and including that entry. The later
        /// reposition then slides it left into place.
        /// </summary>
        public void Add(TickerEntry ticker)
        {
            _entries.Add(ticker);
            ticker.BeforeTweeningIn(this);

            var rect1 = UIUtil.GetUIElementRect(_go);
            var tr = ticker.go.transform;
            _entries.Sort();
            float y = 0;
            foreach (var entry in _entries) {
                y -= UIUtil.GetUIElementRect(entry.go).height;
                if (entry == ticker) break;
            }
            tr.localPosition = new Vector2(rect1.width, y);
            UnityKluges.KlugeGoddamnUnity2017LocalPositionBug(ticker.go);
            // Last sibling draws on top of the other entries while it slides in.
            tr.SetAsLastSibling();

            RefreshEntries();
        }

        /// <summary>
        /// Normal removal slides the entry off to the right, and it is destroyed when the tween
        /// completes. Shutdown destroys it at once.
        /// </summary>
        public void Remove(TickerEntry ticker, bool shutdown=false)
        {
            _entries.Remove(ticker);
            if (shutdown)
                ticker.AfterTweeningOut();
            else {
                TweenTickerOffScreen(ticker);
                RefreshEntries();
            }
        }

        /// <summary>
        /// Only the first expired entry in list order is removed per tick; the rest go on later
        /// ticks, which spaces out the slide-outs.
        /// </summary>
        internal void OnClockTick()
        {
            var dt = Time.unscaledDeltaTime;
            TickerEntry tick0 = null;
            for (var i=0 ; i<_entries.Count ; ++i) {
                var ticker = _entries[i];
                ticker.timeleft -= dt;
                if (ticker.timeleft <= 0.0f && tick0 == null) tick0 = ticker;
            }
            if (tick0 != null) Remove(tick0);
        }

        /// <summary>
        /// Example: heights 40 and 30 give targets y=0 and y=-40.
        /// </summary>
        internal void RepositionDirtyEntries()
        {
            float y = 0;
            _entries.Sort();
            foreach (var ticker in _entries) {
                TweenTickerToListPosition(ticker, y);
                var rect = UIUtil.GetUIElementRect(ticker.go);
                y -= rect.height;
            }
        }

        private void RefreshEntries()
        {
            // Repositioning is deferred to the next OnGUI, so several adds or removes in one frame
            // give one re-layout.
            _go.GetComponent<TickerUpdateComponent>().dirty = true;
        }

        private void TweenTickerToListPosition(TickerEntry ticker, float y)
        {
            // cancel any running tweens
            LeanTween.cancel(ticker.go);
            // animate into position
            LeanTween.moveLocal(ticker.go, new Vector3(0,y,0), 0.2f).setEase(LeanTweenType.easeOutQuad);
        }

        private void TweenTickerOffScreen(TickerEntry ticker)
        {
            var rect1 = UIUtil.GetUIElementRect(_go);
            var tr = ticker.go.transform;
            var pos = tr.localPosition;
            // First sibling draws the leaving entry behind the others as they slide up over it.
            tr.SetAsFirstSibling();
            LeanTween.cancel(ticker.go);
            // Moves x from its current value to one panel-width further right, keeping y fixed.
            LeanTween.value(ticker.go, val => tr.localPosition = new Vector3(val, pos.y), pos.x, pos.x + rect1.width, 0.3f)
                .setEase(LeanTweenType.easeOutQuad)
                .setOnComplete(ticker.AfterTweeningOut);
        }

        class TickerUpdateComponent : MonoBehaviour
        {
            public bool dirty = false;

            public void OnGUI()
            {
                if (dirty) {
                    dirty = false;
                    Game.ctx.hud.tickers.RepositionDirtyEntries();
                }
            }
        }
    }
}
