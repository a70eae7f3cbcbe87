using Game.Services;
using Game.Services.Input;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.UI.Popups
{

/// <summary>
/// Message popup with a single OK button and an optional callback.
/// </summary>
public class OkPopup : BasePopup
{
	public OkPopup(string message, System.Action okCallback)
	{
		_message = message;
		_onok = okCallback;
	}

	/// <summary>
	/// Registers the popup with the dialog service and returns it so callers can change the OK
	/// button later.
	/// </summary>
	public static OkPopup Show(string message, System.Action okCallback = null)
	{
		var popup = new OkPopup(message, okCallback);
		Game.serv.dialogs.AddPopup(popup);
		return popup;
	}

	public static void Hide(BasePopup popup)
	{
		Game.serv.dialogs.RemovePopup(popup);
	}

	protected override GameObject CreateAndAttachGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.OKPopup, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Ok Button").onClick.AddListener(OnOk);
		UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = Loc.Get("button.ok");
		UIUtil.GetTextMesh(_go, "Panel/Body").text = _message;
		// Keeps the body text rect at a set size so the message lays out in the panel.
		UIUtil.ForceRectSizeHack(UIUtil.GetChild(_go, "Panel/Body"), 200, 10);
	}

	protected override void ReleaseGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Ok Button").onClick.RemoveAllListeners();
	}

	public override void OnPopped()
	{
		// Drops the callback and message once popped so captured objects are not held by a dead
		// popup.
		_onok = null;
		_message = null;
		base.OnPopped();
	}

	public void SetOkButtonInteractable(bool interactable, string newlabel = null)
	{
		UIUtil.GetButton(_go, "Panel/Ok Button").interactable = interactable;
		if (newlabel != null)
		{
			UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = newlabel;
		}
	}

	protected void OnOk()
	{
		// Callback runs before the popup is removed, so it can still read or change this popup.
		if (_onok != null) _onok();
		Hide(this);
	}

	protected string _message;
	protected System.Action _onok;
}

}
