/*
 * Animates two sliders so that a change shows as a highlighted gap. On a rise the highlight slider
 * jumps to the new value and m_slider climbs after it. On a fall m_slider drops at once and the
 * highlight slider follows it down. A single coroutine moves whichever slider lags, with a
 * per-frame step that accelerates from m_startVelocity.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderHighlighter : MonoBehaviour
{
    [SerializeField]
    private Slider m_slider = null;

    [SerializeField]
    private Slider m_highlightSlider = null;

    [SerializeField]
    private float m_startVelocity = 0.05f;

    [SerializeField]
    private float m_acceleration = 0.4f;

    private float m_targetValue;
    private float m_currentValue;

    private Coroutine m_context;

    private void Awake()
    {
        if (m_slider)
            m_currentValue = m_slider.value;
    }

    private void OnDisable()
    {
        m_context = null;
    }

    public void Value(float value, bool force = false)
    {
        m_targetValue = value;
        if (force)
        {
            m_highlightSlider.value = m_targetValue;
            m_slider.value = m_targetValue;
            m_currentValue = m_targetValue;
        }
        else
        {
            // m_currentValue tracks the slider that is still moving, so it decides which slider
            // snaps straight to the target.
            if (m_targetValue > m_currentValue)
                m_highlightSlider.value = m_targetValue;
            else
                m_slider.value = m_targetValue;

            if(m_context == null)
                m_context = StartCoroutine(AnimateValue());
        }
    }

    System.Collections.IEnumerator AnimateValue()
    {
        float velocity = m_startVelocity;
        Slider slider = null;

        do
        {
            // The slider is chosen again each frame, so a target that reverses direction
            // mid-animation moves the other slider.
            if (m_targetValue > m_currentValue)
                slider = m_slider;
            else
                slider = m_highlightSlider;

            velocity += m_acceleration * Time.deltaTime;
            slider.value = m_currentValue = Mathf.MoveTowards(slider.value, m_targetValue, velocity);

            yield return null;
        }
        while (m_currentValue != m_targetValue);

        m_context = null;
    }
}
