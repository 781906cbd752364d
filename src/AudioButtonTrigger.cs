/*
 * Plays button sound effects through the scene's AudioTriggerManager in response to Unity UI
 * pointer events. Each event takes the sound category set for it in Button and first checks
 * TriggerOverrides for a custom trigger id. The default sound is sent as the category name plus an
 * event id such as "Down". m_pressed links the events, so a cancel sound plays only when the
 * pointer leaves while the button is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class AudioButtonTrigger : MonoBehaviour,IPointerDownHandler,IPointerEnterHandler,IPointerUpHandler,IPointerExitHandler,IPointerClickHandler
{
    /// <summary>
    /// Fetched in OnEnable, so the component must have been enabled before TriggerSFX or
    /// TriggerOverrideSFX run.
    /// </summary>
    private AudioTriggerManager m_triggerManager;
    private bool m_pressed;
    public AudioButtonType Button = new AudioButtonType();

    public enum InputType
    {
        None,
        Over,
        Down,
        Up,
        Cancel
    }

    [System.Serializable]
    public class Override
    {
        public InputType OverrideType;
        public ButtonType ButtonType = ButtonType.None;
        public bool ReplaceSFX = true;
        public string OverrideTriggerId;
    }
    public List<Override> TriggerOverrides = new List<Override>();

    /// <summary>
    /// Takes the first override that matches both this input and the button's current category,
    /// plays its trigger id, and returns ReplaceSFX so the caller can skip the default sound. With
    /// ReplaceSFX false, both sounds play. If no override matches, the method returns false.
    /// </summary>
    private bool CheckOverride(InputType inputType, ButtonType buttonType)
    {
        for (int i = 0; i < TriggerOverrides.Count; i++)
        {
            if (TriggerOverrides[i].OverrideType == inputType && TriggerOverrides[i].ButtonType == buttonType)
            {
                TriggerOverrideSFX(TriggerOverrides[i].OverrideTriggerId);
                return TriggerOverrides[i].ReplaceSFX;
            }
        }
        return false;
    }

    private string m_mouseOverID = "Over";
    private string m_mouseDownID = "Down";
    private string m_mouseCancelID = "Cancel";
    private string m_mouseUpID = "Up";


	void OnEnable ()
	{
		m_triggerManager = SceneSingleton<AudioTriggerManager>.Instance;
	}

    public void SetType(ButtonType type)
    {
        // Tab, and any other value not listed here, leaves Button unchanged.
        switch (type)
        {
            case ButtonType.Normal: Button.SetNormal(); break;
            case ButtonType.CTA: Button.SetCTA(); break;
            case ButtonType.CTP: Button.SetCTP(); break;
            case ButtonType.Inactive: Button.SetInactive(); break;
            case ButtonType.None: Button.SetNone(); break;
        }
    }
	
	public void OnPointerEnter(PointerEventData eventData)
	{
        // An override can still fire when OverSFX is None, because None is also the default
        // ButtonType of an override.
        if (CheckOverride(InputType.Over, Button.OverSFX)) { return; }
        if(Button.OverSFX != ButtonType.None) { TriggerSFX(Button.OverSFX, m_mouseOverID); }
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        m_pressed = true;
        if (CheckOverride(InputType.Down, Button.DownSFX)) { return; }
        if(Button.DownSFX != ButtonType.None) { TriggerSFX(Button.DownSFX, m_mouseDownID); }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving a button that is not held plays nothing.
        if (!m_pressed) { return; }
        if (CheckOverride(InputType.Cancel, Button.CancelSFX)) { return; }
        if(Button.CancelSFX != ButtonType.None) { TriggerSFX(Button.CancelSFX, m_mouseCancelID); }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        m_pressed = false;
        if (CheckOverride(InputType.Up, Button.UpSFX)) { return; }
        if(Button.UpSFX != ButtonType.None) { TriggerSFX(Button.UpSFX, m_mouseUpID); }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_pressed = false;
    }

    private void TriggerSFX(ButtonType type, string id)
    {
        // The enum name serves as the category: for example, CTA on press gives
        // TriggerButton("CTA", "Down").
        m_triggerManager.TriggerButton(type.ToString(), id);
    }

    private void TriggerOverrideSFX(string id)
    {
        m_triggerManager.TriggerAudio(id);
    }
}
