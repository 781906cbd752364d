/*
 * Map button for the black market. When enabled, it sets its animator's button type and points its
 * countdown at the black market's expiry time. Pointer handlers drive the animator's "Pressed"
 * flag, and OpenBlackMarket fires the "BlackMarket" window transition.
 */
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIBlackMarketMapButton : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler
{
    [SerializeField]
    private TextTimer m_timer = null;

    [SerializeField]
    private Animator m_animator = null;

    /// <summary>
    /// Records that a press began on this button, so dragging off and back on restores the pressed
    /// look.
    /// </summary>
    private bool m_heldDown = false;

    private void OnEnable()
    {
        m_animator.SetInteger("EventButtonType", 1);

        ServerBlackMarket serverBlackMarket =
            OnlineServiceManager.Instance.GetService<PlayerService>().Player.BlackMarket;

        m_timer.Expires = serverBlackMarket.ExpireTime;
    }

    public void OpenBlackMarket()
    {
        WindowFlow.Instance.Trigger("BlackMarket");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_heldDown = true;
        m_animator.SetBool("Pressed", true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Entering without an active press leaves the animation unchanged.
        if (!m_heldDown)
        {
            return;
        }

        m_animator.SetBool("Pressed", true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_animator.SetBool("Pressed", false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Releasing clears the held flag only. The "Pressed" animator value keeps whatever was
        // last set.
        m_heldDown = false;
    }
}
