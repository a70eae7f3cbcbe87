/*
 * Fills the sibling TextMeshProUGUI with the string Loc.Get returns for lockey, in Awake and again
 * on every Refresh call.
 */
using TMPro;
using Game.Services;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizeText : MonoBehaviour
{
	public string lockey;

	void Awake()
	{
		Refresh();
	}

	public void Refresh()
	{
		var tt = Loc.Get(lockey);
		var txt = GetComponent<TextMeshProUGUI>();
		txt.text = tt;
	}
}
