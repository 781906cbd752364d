/*
 * Offer button showing an icon and, for timed offers, a countdown; tapping runs the supplied
 * callback.
 */
using System;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class OfferButton : OfferButtonGraphic
{
    [SerializeField]
    private Image m_icon;
    [SerializeField]
    private TextTimer m_textTimer;

    private Func<bool, bool> m_onShowOffer;
    private bool m_isTimedOffer;

    public void Init(Sprite icon, DateTime expires, Func<bool, bool> onShowOffer)
    {
        m_icon.sprite = icon;
        m_icon.enabled = true;

        // DateTime.MaxValue marks an offer with no end, which hides the timer.
        m_isTimedOffer = expires != DateTime.MaxValue;

        if(m_isTimedOffer)
        {
            m_textTimer.Expires = expires;
        }

        m_textTimer.gameObject.SetActive(m_isTimedOffer);
            
        m_onShowOffer = onShowOffer;
    }

    /// <summary>
    /// A finished timed offer ignores taps; the callback gets false and its result is unused.
    /// </summary>
    public void ShowOffer()
    {
        if( m_isTimedOffer && m_textTimer.Finished )
        {
            return;
        }
        else
        {
            m_onShowOffer(false);
        }
    }
}
