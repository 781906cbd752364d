/*
 * Tab button for one artefact rarity in the artefact change popup. A click raises Clicked with the
 * tab itself, which the popup uses to switch tabs. ToggleActive drives the optional pointer image
 * and the Animator's Active flag, while pointer enter and exit drive Highlight. On enable, the tab
 * shows itself as active if the popup reports it as the active tab.
 */
using System;
using Definitions;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIArtefactTab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public ArtefactDefinition.ArtefactRarity Rarity;
	public UIArtefactChange  m_artefactChange;
	public Image Pointer;
	public Animator Anim;
	public GameObject newObject;

	public event Action<UIArtefactTab> Clicked = (a) => { };

	public void Init()
	{
		ToggleActive(false);
	}

	public void UIClicked()
	{
		Clicked(this);
	}

	void OnEnable()
	{
		// GetActiveTab falls back to the first tab, so the first tab shows as active when no tab
		// has been chosen yet.
		if (m_artefactChange.GetActiveTab == this)
		{
			ToggleActive(true);
		}
	}

	public void ToggleActive(bool isActive)
	{
		if (Pointer != null)
		{
			Pointer.gameObject.SetActive(isActive);
		}

		SetAnimationState(isActive);
	}

	void SetAnimationState(bool isActive)
	{
		Anim.SetBool("Active", isActive);
		// Setting a tab active or inactive also clears any hover highlight.
		Anim.SetBool("Highlight", false);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		Anim.SetBool("Highlight", true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		Anim.SetBool("Highlight", false);
	}

	public void SetNewVisible(bool visible)
	{
		newObject.SetActive(visible);
	}
}
