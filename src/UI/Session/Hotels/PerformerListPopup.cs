using Game.Session.Sim;
using Game.Systems;
using Game.UI.Popups;
using Game.UI.MouseOvers;
using Game.Util;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UIP=Game.Util.UIPrefab;

namespace Game.UI.Session.Hotels {
  public class PerformerListPopup : BasePopup {
    protected override bool _dontHide { get { return true; } }

    /// <summary>
    /// Static so the chosen filters outlive the popup; null means first open, when every filter
    /// starts enabled.
    /// </summary>
    static List<string> _filtersEnabled;
    List<PerformerListFilterContext> _filters;

    protected override GameObject CreateAndAttachGameObject() {
      return UIUtil.MakeUIPrefab(UIP.HotelPerformerListPopup, UIUtil.FindCanvas());
    }

    protected override void InitializeGameObject() {
      UnityEventExtensions.SetListener(UIUtil.GetButton(_go, "Panel/Close Button").onClick, Close);
      Game.serv.mouseovers.Register(MouseOverType.PerformerListMouseover, new PerformerListMouseOver());
    }

    public override void OnActivated() {
      base.OnActivated();
      // Rebuilt on every activation because the filter components belong to the freshly made
      // prefab.
      _filters = new List<PerformerListFilterContext>();
      InitializeFilters(UIUtil.GetChild(_go, "Panel/Filters"));
      RefreshCards();
			Game.instance.ReclaimMemoryAsync(false);
		}

    protected override void ReleaseGameObject() {
      Game.serv.mouseovers.Unregister(MouseOverType.PerformerListMouseover);
      _filters.Clear();
      UIUtil.DestroyAllChildren(GetCardContainer());
    }

    GameObject GetCardContainer() {
      return UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
    }

    void RefreshCards() {
      GameObject container = GetCardContainer();
      List<PerformerRecord> newrecs = GetFilteredSortedPerformers();

      // Cards are reused by child index, so child i always shows record i after this loop.
      UIUtil.EnsureEntryCount(container, newrecs.Count, CreateCard);
      for (int i = 0, iend = newrecs.Count; i < iend; ++i) {
        Transform tr = container.transform.GetChild(i);
        UpdateCard(tr.gameObject, newrecs[i]);
      }
      // The extras panel is the empty-result message and shows only when no performer passes the
      // filters.
      UIUtil.GetChild(_go, "Panel/Extras").SetActive(newrecs.Count == 0);

      UIUtil.RepositionScrolledContainerEntries(container);
      UIUtil.SetScrollRectElasticity(container.transform.parent.gameObject);
    }

    /// <summary>
    /// Order: booked first, then available, then the rest, each band by ascending cash cost. E.g.
    /// available 50, booked 300, locked 10 sorts as booked 300, available 50, locked 10.
    /// </summary>
    List<PerformerRecord> GetFilteredSortedPerformers() {
      List<TagList> taglists = MakeTagLists();
      var sortedrecs = Game.ctx.sim.eventspaces.data.performers.Where(rec => RecMatchesAllTagLists(rec, taglists)).ToList();
      sortedrecs.Sort((a, b) => {
        var BOOKED = PerformerRecord.UIState.Booked;
        var AVAILABLE = PerformerRecord.UIState.Available;
        var astate = a.GetBookingState();
        var bstate = b.GetBookingState();
        // Plain subtraction as the comparison result; costs near int limits would overflow and
        // flip the sign.
        int cost = a.cashcost - b.cashcost;
        if (astate == BOOKED || bstate == BOOKED) {
          return (astate != bstate) ? ((astate != BOOKED) ? 1 : -1) : cost;
        } else if (astate == AVAILABLE || bstate == AVAILABLE) {
          return (astate != bstate) ? ((astate != AVAILABLE) ? 1 : -1) : cost;
        }
        return cost;
      });
      return sortedrecs;
    }

    // we want any rec that contains at least one generic type tag AND one generic size tag
    bool RecMatchesAllTagLists(PerformerRecord rec, List<TagList> taglists) {
      // An empty tag list fails the match, so clearing every toggle in one group hides all
      // performers.
      return taglists.All(taglist => taglist.Count > 0 && rec.def.tags.ContainsAtLeastOneOf(taglist));
    }

    List<TagList> MakeTagLists() {
      var dict = new Dictionary<PerformerListFilterContext.Group, List<string>>();
      foreach (var fctx in _filters) {
        // get only enabled filters
        if (fctx.gameObject.GetComponent<Toggle>().isOn) {
          DictionaryUtil.Add(dict, fctx.group, fctx.tagname);
        }
      }
      // dict using all possible keys
      foreach (var grp in PerformerListFilterContext.ALL_GROUPS) {
        // Groups with no enabled toggle still get an empty list so RecMatchesAllTagLists rejects
        // everything for that group.
        if (!dict.ContainsKey(grp)) { dict.Add(grp, new List<string>()); }
      }
      return dict.Values.Select(list => new TagList(list)).ToList();
    }

    void InitializeFilters(GameObject filterPanel) {
      foreach (Transform t in filterPanel.transform) {
        var fctx = t.gameObject.GetComponent<PerformerListFilterContext>();
        if (fctx != null) { _filters.Add(fctx); }
      }

      // Tags are stored by name, so two toggles sharing a tagname switch on and off together on
      // reopen.
      if (_filtersEnabled == null) {
        _filtersEnabled = _filters.Select(ctx => ctx.tagname).ToList();
      }
      foreach (var fctx in _filters) {
        var toggle = fctx.gameObject.GetComponent<Toggle>();
        toggle.isOn = _filtersEnabled.Contains(fctx.tagname);
        toggle.onValueChanged.SetListener(OnFiltersChanged);
      }
    }

    /// <summary>
    /// Rebuilds the whole enabled list from the toggles instead of using the changed value.
    /// </summary>
    void OnFiltersChanged(bool ignorethis) {
      _filtersEnabled.Clear();
      foreach (var fctx in _filters) {
        var toggle = fctx.gameObject.GetComponent<Toggle>();
        if (toggle.isOn) { _filtersEnabled.Add(fctx.tagname); }
      }
      RefreshCards();
    }

    GameObject CreateCard() {
      GameObject card = UIUtil.MakeUIPrefab(UIP.HotelPerformerListCard);
      card.GetComponent<Button>().onClick.SetListener(() => OnCardClick(card));
      card.AddComponent<CardContext>();
      return card;
    }

    void UpdateCard(GameObject card, PerformerRecord record) {
      var state = record.GetBookingState();
      card.GetComponent<CardContext>().rec = record;
      UIUtil.GetTextMesh(card, "Name").text = Services.Loc.Get("ui.performerlist.cardname", "name", record.name, "desc", record.category);
      UIUtil.GetTextMesh(card, "Icon").text = Services.Loc.Get(state == PerformerRecord.UIState.Locked ? "ui.performerlist.icon.locked" : (state == PerformerRecord.UIState.Booked ? "ui.performerlist.icon.booked" : "ui.performerlist.icon.waiting"));
      UIUtil.ShowOnlyNthChild(UIUtil.GetChild(card, "Images"), record.GetUIImageIndex());
    }

    void OnCardClick(GameObject go) {
      CardContext ctx = go.GetComponent<CardContext>();
      Game.serv.dialogs.AddPopup(new PerformerDetailsPopup(ctx));
    }

    internal class CardContext : MonoBehaviour {
      public PerformerRecord rec;
    }
  }
}
