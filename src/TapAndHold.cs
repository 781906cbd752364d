/*
 * Shows one on-screen progress indicator for a press-and-hold gesture. The first Holdable to
 * report a press claims the indicator, which moves to the press point. Update then drives it from
 * that Holdable's timings: it appears after AppearTime, fills from TapTime to HoldTime, and plays
 * the completion animation and sound once HoldTime is reached. Releasing the claimed Holdable also
 * ends the gesture and plays completion if the indicator had appeared.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TapAndHold : SceneSingleton<TapAndHold>
{
    [SerializeField]
    private Canvas m_canvas = null;
    [SerializeField]
    private Animator m_animator = null;
    [SerializeField]
    private RectTransform m_transform = null;
    [SerializeField]
    private Image m_slider = null;

    private Holdable m_holdable = null;
    private bool m_appeared = false;

    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;

    private int m_animIDAppear;
    private int m_animIDComplete;

    private void Start()
    {
        m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;

        m_animIDAppear = Animator.StringToHash("Appear");
        m_animIDComplete = Animator.StringToHash("Complete");
    }

    public void OnHoldableDown(Holdable holdable, PointerEventData eventData)
    {
        // Presses from other Holdables are ignored while one is already tracked.
        if (m_holdable == null)
        {
            m_holdable = holdable;
            Vector3 screenPoint;
            // Screen-space overlay canvases need a null camera for this conversion.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(m_transform, eventData.position, m_canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : eventData.pressEventCamera, out screenPoint);
            m_transform.position = screenPoint;
            m_appeared = false;
            m_slider.fillAmount = 0;
        }
    }

    private void Update()
    {
        // While NUF.HoldEnabled() is false, the claimed Holdable stays claimed but nothing
        // advances.
        if (m_holdable == null || m_animator == null || !NUF.HoldEnabled())
            return;

        if (!m_appeared && m_holdable.HeldTime > m_holdable.AppearTime)
        {
            m_animator.enabled = true;
            m_animator.SetTrigger(m_animIDAppear);
            m_appeared = true;
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.UI.TapAndHoldDown);
        }

        if (m_holdable.HeldTime >= m_holdable.HoldTime)
        {
            m_animator.enabled = true;
            m_animator.SetTrigger(m_animIDComplete);
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.UI.TapAndHoldSuccess);
            // Clearing the claim here also skips the fill update below and ends further Update
            // work.
            m_holdable = null;
        }

        if (m_holdable && m_appeared)
        {
            // For example, TapTime 0.2, HoldTime 1.0 and HeldTime 0.6 give a fill of 0.5.
            m_slider.fillAmount = (m_holdable.HeldTime - m_holdable.TapTime) / (m_holdable.HoldTime - m_holdable.TapTime);
        }
    }

    public void OnHoldableUp(Holdable holdable, PointerEventData eventData)
    {
        if (m_holdable == holdable)
        {
            if (m_appeared)
            {
                m_animator.enabled = true;
                m_animator.SetTrigger(m_animIDComplete);
                m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.UI.TapAndHoldSuccess);
            }

            m_holdable = null;
        }
    }
}
