/*
 * Saves the back-button modal lock on enable and clears it, then restores the saved value in Exit
 * before going back.
 */
using MelriLor.Core;
using UnityEngine;

public class EventDailyInfoPopup : Window
{
    bool m_BackButtonModalState;

    void OnEnable()
    {
        m_BackButtonModalState = Singleton<BackButtonHandler>.Instance.ModalLock;
        Singleton<BackButtonHandler>.Instance.ModalLock = false;
    }

    public void Exit()
    {
        Singleton<BackButtonHandler>.Instance.ModalLock = m_BackButtonModalState;
        WindowFlow.Trigger("Back");
    }
}
