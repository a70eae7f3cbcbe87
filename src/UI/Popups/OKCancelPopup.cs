using Game.Services;
using Game.Services.Input;
using Game.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.UI.Popups
{

/// <summary>
/// Message popup with OK and Cancel, each with an optional callback run before the popup closes.
/// </summary>
public class OkCancelPopup : BasePopup
{
	public OkCancelPopup(string message, System.Action okCallback, System.Action cancelCallback)
	{
		_message = message;
		_onok = okCallback;
		_oncancel = cancelCallback;
	}

	public static OkCancelPopup Show(string message, System.Action okCallback = null, System.Action cancelCallback = null)
	{
		var popup = new OkCancelPopup(message, okCallback, cancelCallback);
		Game.serv.dialogs.AddPopup(popup);
		return popup;
	}

	public static void Hide(BasePopup popup)
	{
		Game.serv.dialogs.RemovePopup(popup);
	}

	protected override GameObject CreateAndAttachGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.OKCancelPopup, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Ok Button").onClick.AddListener(OnOk);
		UIUtil.GetButton(_go, "Panel/Cancel Button").onClick.AddListener(OnCancel);
		UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = Loc.Get("button.ok");
		UIUtil.GetTextMesh(_go, "Panel/Cancel Button/Text").text = Loc.Get("button.cancel");
		UIUtil.GetTextMesh(_go, "Panel/Body").text = _message;
		UIUtil.ForceRectSizeHack(UIUtil.GetChild(_go, "Panel/Body"), 200, 10);
	}

	protected override void ReleaseGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Cancel Button").onClick.RemoveAllListeners();
		UIUtil.GetButton(_go, "Panel/Ok Button").onClick.RemoveAllListeners();
	}

	public override void OnPopped()
	{
		// Only the OK callback and message are cleared here; the cancel callback stays referenced.
		_onok = null;
		_message = null;
		base.OnPopped();
	}

	protected void OnOk()
	{
		if (_onok != null) _onok();
		Hide(this);
	}

	protected void OnCancel()
	{
		// Cancel callback runs first, then the popup is removed, as with OK.
		if (_oncancel != null) _oncancel();
		Hide(this);
	}

	protected string _message;
	protected System.Action _onok;
	protected System.Action _oncancel;
}

}
