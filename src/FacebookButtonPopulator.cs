/*
 * Drives one social button, Connect or Invite, chosen in the inspector. Clicks go to the shared
 * HelperContext, which runs the matching request. For Invite, when the friend helper state says a
 * wait is pending, a countdown to the player's next helper is redrawn every frame and, once it
 * reaches zero, the context is asked to refresh.
 */
using MM;
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;
using MelriLor.FenbeLio;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FacebookButtonPopulator : MonoBehaviour
{
    [SerializeField]
    private Type m_buttonType;

    [SerializeField]
    private UberButton m_button;
    [SerializeField]
    private Text m_slotText;
    [SerializeField]
    private Text m_timerText;

    [SerializeField]
    private HelperContext m_context;

    private Button m_uiButton;

    private bool m_waiting;

    private HelperState.State m_helperState;
    private PlayerState m_playerState;

    public Type FacebookButtonType
    {
        get
        {
            return m_buttonType;
        }
    }

    public UberButton Button
    {
        get
        {
            return m_button;
        }
    }

    void OnEnable()
    {
        m_helperState = HelperState.GetFriendHelperState();
        m_playerState = Singleton<PlayerState>.Instance;

        m_uiButton = m_button.GetComponent<Button>();
        // The listener is added on each enable and removed in OnDisable, so re-enabling never
        // stacks duplicate click handlers.
        m_uiButton.onClick.AddListener(OnButtonClick);

        m_button.ButtonState = ButtonType.Social;

        Populate(m_buttonType);
    }

    void OnDisable()
    {
        m_uiButton.onClick.RemoveListener(OnButtonClick);
    }

    public void Populate(Type type)
    {
        switch (type)
        {
            case Type.Connect:
                break;

            case Type.Invite:

                // Only this state starts the countdown; InviteRequired hides the timer text.
                if (m_helperState == HelperState.State.InviteOrWaitRequired)
                {
                    m_timerText.gameObject.SetActive(true);
                    m_waiting = true;
                }
                else if(m_helperState == HelperState.State.InviteRequired)
                {
                    m_timerText.gameObject.SetActive(false);
                }

                break;
        }
    }

    void Update()
    {
        switch (m_buttonType)
        {
            case Type.Invite:

                if (m_waiting)
                {
                    UpdateTimerText();
                }

                break;
        }
    }

    private void UpdateTimerText()
    {
        TimeService timeService = Services.TimeService;

        // The remaining wait is NextAvailable minus the computed server time: a NextAvailable 90
        // seconds ahead gives a 90-second span, and a past time gives a negative one.
        TimeSpan next_time = Singleton<PlayerState>.Instance.Helper.NextAvailable.Subtract(timeService.ComputedCurrentServerTime);
        m_timerText.text = next_time.ToReadableString();

        // Clearing m_waiting stops further timer updates, so Refresh runs once when the wait ends.
        if (next_time.TotalSeconds <= 0)
        {
            m_waiting = false;
            m_context.Refresh();
        }
    }

    void OnButtonClick()
    {
        m_context.OnButtonPressed(this);
    }

    public enum Type
    {
        Connect,
        Invite
    }
}
