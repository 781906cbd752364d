/*
 * Shares one pulse: m_Alpha goes from 1 to 0 and back every m_period seconds of unscaled time.
 */
using UnityEngine;

public class TimerSynch : MelriLor.Core.Singleton<TimerSynch>
{
    [SerializeField]
    float m_period = 2f;

    public float m_Alpha = 1f;

    void Update()
    {
        m_Alpha = (Mathf.Cos(Time.unscaledTime * 2f * Mathf.PI / m_period) + 1f) * 0.5f;
    }
}
