/*
 * One tab button of the monster details window: a click is raised through the Clicked event for
 * the window to handle, and the tab's pointer image and its Animator "Active" and "Highlight"
 * bools show its state. Pointer enter sets the highlight, while exit or release clears it. On
 * enable, the tab re-activates itself if the window reports it as the active tab.
 */
using MM;
using MelriLor;
using MelriLor.Core;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIMonsterDetailTab : MonoBehaviour, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler
{
    public enum TabDetail
    {
        Info,
        Skills,
        Gems
    }

    public TabDetail Tab;
    /// <summary>
    /// Starts with an empty handler, so UIClicked can invoke it without a null check.
    /// </summary>
    public event Action<UIMonsterDetailTab> Clicked = a => { };
    public Image Pointer;
    public Animator Anim;

    [SerializeField] private UIMonsterDetails m_monsterDetails;    
    public bool StartActive;
    private Definitions.MonsterDefinition m_definition;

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
        if (m_monsterDetails.GetActiveTab == this)
        {
            ToggleActive(true);
        }

        SetHighlight(false);
    }

    public void ToggleActive(bool isActive)
    {        
        Pointer.gameObject.SetActive(isActive);
        SetAnimationState(isActive);
    }

    private void SetAnimationState(bool isActive)
    {
        Anim.SetBool("Active", isActive);
        SetHighlight(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SetHighlight(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SetHighlight(false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        SetHighlight(false);
    }

    public void SetHighlight(bool on)
    {        
        Anim.SetBool("Highlight", on);
    }
}
