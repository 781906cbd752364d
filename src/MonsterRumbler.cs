/*
 * Shakes the object about its resting local position for a set time, with the strength falling
 * linearly toward zero. A new rumble during one only replaces the strength and end time, so the
 * object still returns to the first rest position. Update holds while time is stopped and snaps
 * back at the end.
 */
using UnityEngine;

public class MonsterRumbler : MonoBehaviour
{
	[SerializeField]
	private float m_weakRumbleStrength = 1;
	[SerializeField]
	private float m_normalRumbleStrength = 2;
	[SerializeField]
	private float m_strongRumbleStrength = 4;
	[SerializeField]
	private Vector3 m_rumbleWeight = new Vector3(1, 1, 0);

	private float m_activeRumbleStrength;
	private float m_rumbleEndTime;
	private float m_decay;
	private Vector3 m_restPosition;
	private bool m_rumbling;

	public void DoWeakRumble(float duration = 0.5f)
	{
		Rumble(m_weakRumbleStrength, duration);
	}

	public void DoNormalRumble(float duration = 0.3f)
	{
		Rumble(m_normalRumbleStrength, duration);
	}

	public void DoStrongRumble(float duration = 0.3f)
	{
		Rumble(m_strongRumbleStrength, duration);
	}

	private void Rumble(float strength, float duration)
	{
		if (!m_rumbling)
		{
			m_restPosition = transform.localPosition;
			m_rumbling = true;
		}

		m_activeRumbleStrength = strength;
		// The strength falls to about zero at the end time: 4 over 0.3 s drops by about 13.3 per
		// second.
		m_decay = strength / duration;
		m_rumbleEndTime = Time.time + duration;
	}

	void Update()
	{
		if (!m_rumbling || Time.timeScale == 0)
		{
			return;
		}

		if (Time.time >= m_rumbleEndTime)
		{
			transform.localPosition = m_restPosition;
			m_rumbling = false;
		}
		else
		{
			transform.localPosition = m_restPosition + Vector3.Scale(Random.onUnitSphere * m_activeRumbleStrength, m_rumbleWeight);
			m_activeRumbleStrength -= m_decay * Time.deltaTime;
		}
	}
}
