using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game.Services;

/// <summary>
/// Clickable scenario entry that passes itself to OnSelectCallback.
/// </summary>
public class ScenarioSlot: MonoBehaviour, IPointerClickHandler
{
	public Action<ScenarioSlot> OnSelectCallback;

	public ScenarioDefinition def;

	public Image baseImage;

	public Selectable selectable;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		OnSelectCallback (this);
	}
}
