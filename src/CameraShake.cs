/*
 * Shakes the object it sits on by jittering its local position randomly. A shake starts at one of
 * three set strengths and fades linearly to nothing over the given duration, then the position is
 * reset to zero. The component stays disabled between shakes, so Update only runs while a shake is
 * active.
 */
using UnityEngine;
using System;

public class CameraShake : SceneSingleton<CameraShake>
{
    private float m_activeRumbleStrength = 0;
    private float m_rumbleEndTime;

    [SerializeField]
    private float m_weakRumbleStrength = 1;
    [SerializeField]
    private float m_normalRumbleStrength = 2;
    [SerializeField]
    private float m_strongRumbleStrength = 4;
    [SerializeField]
    private Vector3 m_rumbleWeight = Vector3.one;
    private float m_decay;

    void Awake()
    {
        // Starting disabled keeps Update from running, and from zeroing the local position, until
        // a shake begins.
        this.enabled = false;
    }

    public void DoWeakShake(float duration)
    {
        m_activeRumbleStrength = m_weakRumbleStrength;
        // The decay per second makes the strength reach zero right at the end time; for example a
        // strength of 4 over 0.5 seconds gives a decay of 8 per second.
        m_decay = m_activeRumbleStrength / duration;
        m_rumbleEndTime = Time.time + duration;
        this.enabled = true;
    }

    public void DoNormalShake(float duration)
    {
        m_activeRumbleStrength = m_normalRumbleStrength;
        m_decay = m_activeRumbleStrength / duration;
        m_rumbleEndTime = Time.time + duration;
        this.enabled = true;
    }

    public void DoStrongShake(float duration)
    {
        m_activeRumbleStrength = m_strongRumbleStrength;
        m_decay = m_activeRumbleStrength / duration;
        m_rumbleEndTime = Time.time + duration;
        this.enabled = true;
    }

    void Update()
    {
        // While the game is paused, the current offset is held and the strength does not fall.
        if (Time.timeScale == 0)
        {
            return;
        }

        if (Time.time >= m_rumbleEndTime)
        {
            // The rest position is taken to be the local origin, so the object should sit at zero
            // relative to its parent.
            transform.localPosition = Vector3.zero;
            this.enabled = false;
        }
        else
        {
            // A random direction of length equal to the current strength is scaled per axis by the
            // weight; a weight of (1, 1, 0), for example, keeps the shake in the XY plane.
            transform.localPosition = Vector3.Scale(UnityEngine.Random.onUnitSphere * m_activeRumbleStrength, m_rumbleWeight);
            m_activeRumbleStrength -= m_decay * Time.deltaTime;
        }
    }
}
