/*
 * Counts a Text's integer toward a target with an accelerating per-frame step, using one coroutine
 * at a time. The coroutine is stopped on disable and restarted on enable if the target was not
 * reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextValueUpdater : MonoBehaviour
{
    [SerializeField]
    private Text m_text = null;

    [SerializeField]
    private float m_startVelocity = 0.05f;

    [SerializeField]
    private float m_acceleration = 0.4f;

    private int m_targetValue;
    private int m_currentValue;

    private Coroutine m_context;

    /// <summary>
    /// A Value call made while inactive only stored the target, and this starts the animation
    /// whenever the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        if(m_targetValue != m_currentValue)
        {
            Value(m_targetValue);
        }
    }

    private void OnDisable()
    {
        if (m_context != null)
        {
            StopCoroutine(m_context);
            m_context = null;
        }
    }

    public void Value(int value, bool force = false)
    {
        m_targetValue = value;
        if (force)
        {
            m_text.text = m_targetValue.ToString();
            m_currentValue = m_targetValue;
        }
        else if (m_context == null && isActiveAndEnabled)
        {
            // StartCoroutine fails on an inactive object, so while inactive only the target is
            // stored, and OnEnable picks it up later.
            m_context = StartCoroutine(AnimateValue());
        }
    }

    System.Collections.IEnumerator AnimateValue()
    {
        float velocity = m_startVelocity;

        do
        {
            velocity += m_acceleration * Time.deltaTime;
            // MoveTowards works in floats, and the result is cast back to int before it is shown
            // and stored.
            m_text.text = (m_currentValue = (int)Mathf.MoveTowards(m_currentValue, m_targetValue, velocity)).ToString();
            yield return null;
        }
        while (m_currentValue != m_targetValue);

        m_context = null;
    }
}
