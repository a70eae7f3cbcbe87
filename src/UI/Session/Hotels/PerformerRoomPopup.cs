using Game.Session.Entities;
using Game.Session.Sim;
using Game.UI.Popups;
using Game.Util;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UIP=Game.Util.UIPrefab;

namespace Game.UI.Session.Hotels {
  /// <summary>
  /// Lets the player pick one room from the performer's event space templates; successFn gets the
  /// chosen room entity.
  /// </summary>
  public class PerformerRoomPopup : BasePopup {
    PerformerRecord _rec;
    Action<Entity> _successFn;
    CardContext _lastcard;

    public PerformerRoomPopup(PerformerRecord rec, Action<Entity> successFn) {
      _rec = rec;
      _successFn = successFn;
    }

    protected override GameObject CreateAndAttachGameObject() {
      return UIUtil.MakeUIPrefab(UIPrefab.HotelPerformerRoomPopup, UIUtil.FindCanvas());
    }

    protected override void InitializeGameObject() {
      UnityEventExtensions.SetListener(UIUtil.GetButton(_go, "Panel/Close Button").onClick, Close);
      UnityEventExtensions.SetListener(UIUtil.GetButton(_go, "Panel/Back Button").onClick, Close);
      UnityEventExtensions.SetListener(UIUtil.GetButton(_go, "Panel/Ok Button").onClick, OnConfirm);
      // Stays off until a card is switched on, so OnConfirm cannot run with no choice shown.
      UIUtil.GetButton(_go, "Panel/Ok Button").interactable = false;
      UIUtil.GetTextMesh(_go, "Panel/Description").text = Services.Loc.Get("ui.performerroom.desc");
      var container = GetCardContainer();
      UIUtil.DestroyAllChildren(container.transform);
      CreateCards(container);
      UIUtil.SetScrollRectElasticity(container.transform.parent.gameObject);
    }

    protected override void ReleaseGameObject() {
      _rec = null;
      _successFn = null;
      _lastcard = null;
    }

    GameObject GetCardContainer() {
      return UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
    }

    bool IsAnyCardSelected() {
      return GetCardContainer().GetComponent<ToggleGroup>().AnyTogglesOn();
    }

    void CreateCards(GameObject container) {
      foreach (var template in _rec.def.eventspaces) {
        CreateCards(container, template);
      }
    }

    void CreateCards(GameObject container, string template) {
      // Null means no rooms of that template exist, and that template adds no cards.
      var rooms = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
      if (rooms != null) {
        foreach (var room in rooms) {
          CreateCard(container, room);
        }
      }
    }

    void CreateCard(GameObject container, Entity room) {
      var val = UIUtil.MakeUIPrefab(UIPrefab.HotelPerformerRoomCard, container);
      var ctx = val.AddComponent<CardContext>();
      ctx.room = room;

      bool booked, canassign;
      Game.ctx.sim.eventspaces.GetRoomAssignmentState(room, out booked, out canassign);
      var toggle = val.GetComponent<Toggle>();
      toggle.isOn = false;
      toggle.group = container.GetComponent<ToggleGroup>();
      toggle.onValueChanged.SetListener((bool newval) => OnCardValueChange(val, newval));
      // Booked or dirty rooms still show, but cannot be chosen.
      toggle.interactable = canassign;

      string desc = !canassign ? (booked ? "ui.performerroom.toggle.booked" : "ui.performerroom.toggle.dirty") : "ui.performerroom.toggle.ready";
      // Only booked rooms have a record to name; others pass an empty contender.
      string contender = !booked ? string.Empty : Game.ctx.sim.eventspaces.FindRecordForEventSpace(room).name;
      UIUtil.GetTextMesh(val, "Label").text = Services.Loc.Get(desc, "roomname", room.components.unit.GetInstanceOrCategoryName(), "floor", room.data.placement.gridpos.y, "name", contender);
    }

    void OnCardValueChange(GameObject val, bool value) {
      // Switching off is ignored, so _lastcard keeps the last card switched on.
      if (!value) { return; }
      UIUtil.GetButton(_go, "Panel/Ok Button").interactable = IsAnyCardSelected();
      _lastcard = val.GetComponent<CardContext>();
    }

    void OnConfirm() {
      if (_lastcard == null) { return; }
      // Closes first, so the caller's own pops start from the popup beneath this one.
      var room = _lastcard.room;
      var successFn = _successFn;
      Close();
      successFn.Invoke(room);
    }

    internal class CardContext : MonoBehaviour {
      public Entity room;
    }
  }
}
