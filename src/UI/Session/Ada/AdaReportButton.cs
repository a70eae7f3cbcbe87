/*
 * Report selector button: Initialize stores the report type, which AdaReport reads on a click, and
 * sets the click handler and the localized label.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Game.Util;
using Game.Services;

namespace Game.UI.Session.Ada
{

class AdaReportButton : MonoBehaviour
{
	public AdaReport.Type type;

	public void Initialize(string lockey, AdaReport.Type type, UnityAction onclick)
	{
		this.type = type;
		UIUtil.GetButton(gameObject, "Button").onClick.SetListener(onclick);
		UIUtil.GetTextMesh(gameObject, "Button/Text").text = Loc.Get(lockey);
	}
}

}
