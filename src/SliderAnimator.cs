/*
 * Eases a Slider toward a target with a per-frame step that starts at m_startVelocity and grows by
 * m_acceleration per second. Value sets the target and starts at most one coroutine, which follows
 * later targets until it lands on the current one exactly.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderAnimator : MonoBehaviour
{
    [SerializeField]
    private Slider m_slider = null;

    [SerializeField]
    private float m_startVelocity = 0.05f;

    [SerializeField]
    private float m_acceleration = 0.4f;

    private float m_targetValue;
    private float m_currentValue;

    private Coroutine m_context;

    private void Awake()
    {
        if(m_slider)
            m_currentValue = m_slider.value;
    }

    private void OnDisable()
    {
        // Disabling only the component does not stop a coroutine, but deactivating the GameObject
        // does. Clearing the handle lets the next Value call start a fresh one.
        m_context = null;
    }

    public void Value(float value, bool force = false)
    {
        m_targetValue = value;
        if(force)
        {
            m_slider.value = m_targetValue;
            m_currentValue = m_targetValue;
        }
        else if (m_context == null)
        {
            m_context = StartCoroutine(AnimateValue());
        }
    }

    System.Collections.IEnumerator AnimateValue()
    {
        float velocity = m_startVelocity;
        
        do
        {
            velocity += m_acceleration * Time.deltaTime;
            // The step is in slider units per frame and is not scaled by time. MoveTowards returns
            // the target exactly once it is within one step, which ends the loop.
            m_slider.value = m_currentValue = Mathf.MoveTowards(m_slider.value, m_targetValue, velocity);

            yield return null;
        }
        while(m_currentValue != m_targetValue);

        m_context = null;
    }
}
