/*
 * Routes presses of the Escape key to the most recently pushed back handler. Presses are ignored
 * while ModalLock is set or the request blocker screen is showing. If no handler is pushed, the
 * Map state is active and the hamburger menu is closed, it asks the player to confirm quitting
 * instead. Every accepted press also stops a cross-promo popup that reports ready.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

public class BackButtonHandler : Singleton<BackButtonHandler>
{
    public delegate void BackButtonAction();

    public void PushAction( BackButtonAction action )
    {
        ButtonPressedChain.Add( action );
    }

    public void PopAction( BackButtonAction action )
    {
        ButtonPressedChain.Remove( action );
    }

    /// <summary>
    /// Used as a stack: only the last element runs. PopAction removes the first matching delegate,
    /// so handlers may leave in any order.
    /// </summary>
    List<BackButtonAction> ButtonPressedChain = new List<BackButtonAction>();

    public System.Action PopupClosedNotifier;

    public bool AppQuitState = false;

    public bool ModalLock = false;

    private Coroutine m_exitCoroutine = null;

    void Update()
    {
        bool lockState = ModalLock || SceneSingleton<RequestBlockerScreen>.Instance.IsShowing;

        const KeyCode backKey = KeyCode.Escape;
        if( Input.GetKeyDown( backKey ) && !lockState )
        {
            if (ButtonPressedChain.Count == 0)
            {
                string stateName = WindowFlow.Instance.ActiveState.Name;

                if ( stateName.Equals("Map") && !HamburgerButtons.HamburgerActive)
                {
                    m_exitCoroutine = StartCoroutine(ExitApp());
                }
            }
            else
            {
                // The handler stays in the list after running, so its owner must call PopAction to
                // remove it.
                BackButtonAction action = ButtonPressedChain[ButtonPressedChain.Count - 1];
                action();
            }

            //check and hide any showing cross promo popup
            if( MelriLor.CrossPromo.CrossPromo.Exists )
            {
                var promoSingleton = MelriLor.CrossPromo.CrossPromo.Instance;

                if( promoSingleton.Ready() )
                {
                    promoSingleton.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Asks for confirmation and quits app when confirmed
    /// </summary>
    IEnumerator ExitApp()
    {
        ErrorContext context = new ErrorContext(
            Localization.Instance.Translate("CONFIRM_QUIT_MSG"),
            "YES",
            "NO",
            ButtonType.Normal,
            ButtonType.Normal,
            "CONFIRM_QUIT_TITLE", ErrorContext.ButtonDetails.None, true);
        yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
        // Quits only on Confirm; any other result leaves the app running on the map.
        if (context.Result == ErrorPopup.Result.Confirm)
        {
            Application.Quit();
        }

        m_exitCoroutine = null;
    }
}
