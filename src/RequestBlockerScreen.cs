/*
 * Blocks input during a request. Show turns on the invisible blocker at once and fades the spinner
 * in only after a delay, and Hide fades it out. Both stop running coroutines first, so the latest
 * call wins, and both use unscaled time so they run while the game is paused.
 */
using System.Collections;
using UnityEngine;

public class RequestBlockerScreen : SceneSingleton<RequestBlockerScreen>
{
    [SerializeField]
    private GameObject m_root = null;
    [SerializeField]
    private GameObject m_invisibleBlocker = null;
    [SerializeField]
    private CanvasGroup m_spinnerGroup = null;
    [SerializeField]
    private float m_spinnerOverlayDelay = 3;
    [SerializeField]
    private float m_fadeDuration = 0.5f;

    private float m_alpha = 0;

    public bool IsShowing { get; private set; }

    public void Show()
    {
        IsShowing = true;
        StopAllCoroutines();
        StartCoroutine(ShowSpinnerOverlayCoroutine());
    }

    public void Hide()
    {
        StopAllCoroutines();
        StartCoroutine(HideSpinnerOverlayCoroutine());
        IsShowing = false;
    }

    private IEnumerator ShowSpinnerOverlayCoroutine()
    {
        m_invisibleBlocker.SetActive(true);
        m_root.SetActive(true);
        // Requests hidden within this delay never show the spinner.
        yield return new WaitForSecondsRealtime(m_spinnerOverlayDelay);
        m_spinnerGroup.gameObject.SetActive(true);
        float invDuration = 1f / m_fadeDuration;
        float startTime = Time.unscaledTime;
        float endTime = startTime + m_fadeDuration * (1 - m_alpha);
        while (Time.unscaledTime < endTime)
        {
            m_alpha = (Time.unscaledTime - startTime) * invDuration;
            m_spinnerGroup.alpha = m_alpha;
            yield return null;
        }
        m_spinnerGroup.alpha = m_alpha = 1;
    }

    private IEnumerator HideSpinnerOverlayCoroutine()
    {
        m_invisibleBlocker.SetActive(false);
        float invDuration = 1f / m_fadeDuration;
        float startTime = Time.unscaledTime;
        // The fade-out time is proportional to the current alpha: at alpha 0.6 and a 0.5 s
        // duration it takes 0.3 s, falling from 0.6 to 0.
        float endTime = startTime + m_fadeDuration * m_alpha;
        while (Time.unscaledTime < endTime)
        {
            m_alpha = (endTime - Time.unscaledTime) * invDuration;
            m_spinnerGroup.alpha = m_alpha;
            yield return null;
        }
        m_spinnerGroup.alpha = m_alpha = 0;
        m_spinnerGroup.gameObject.SetActive(false);
        m_root.SetActive(false);
    }
}
