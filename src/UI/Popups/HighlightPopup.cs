using Game.Services;
using Game.Services.Input;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Game.UI.Popups
{
/// <summary>
/// OK popup that also shows a second string in an input field so the player can select and copy it.
/// </summary>
public class HighlightPopup : OkPopup
{
	public HighlightPopup(string message, string highlight, System.Action callback = null) : base(message, callback)
	{
		_highlightText = highlight;
	}

	/// <summary>
	/// Hides OkPopup.Show so callers get a HighlightPopup using its own prefab and highlight text.
	/// </summary>
	public static new HighlightPopup Show(string message, string highlight, System.Action callback = null)
	{
		var popup = new HighlightPopup(message, highlight, callback);
		Game.serv.dialogs.AddPopup(popup);
		return popup;
	}

	protected override GameObject CreateAndAttachGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.OkHighlightPopup, UIUtil.FindCanvas());
	}

	/// <summary>
	/// Repeats the base setup instead of calling it, because the highlight prefab has the extra
	/// Highlight Text field.
	/// </summary>
	protected override void InitializeGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Ok Button").onClick.AddListener(OnOk);
		UIUtil.GetTextMesh(_go, "Panel/Ok Button/Text").text = Loc.Get("button.ok");
		UIUtil.GetTextMesh(_go, "Panel/Body").text = _message;
		var trans = _go.transform.Find("Panel/Highlight Text");
		var text = trans.GetComponent<InputField>();
		text.text = _highlightText;
		UIUtil.ForceRectSizeHack(UIUtil.GetChild(_go, "Panel/Body"), 200, 10);
	}

	protected string _highlightText;
}

}
