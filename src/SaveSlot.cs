using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Clickable save entry that reports its saveId through OnSelectCallback.
/// </summary>
public class SaveSlot: MonoBehaviour, IPointerClickHandler
{
	public Action<string> OnSelectCallback;

	public string saveId;

	public Image baseImage;

	public Selectable selectable;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		OnSelectCallback (saveId);
	}
}
