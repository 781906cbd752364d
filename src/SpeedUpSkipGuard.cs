using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While alive, the skip hit area is shown and a tap on it speeds the game up; disposing hides the
/// area again and puts the time scale back.
/// </summary>
public class SpeedUpSkipGuard : IDisposable
{
	private const float c_defaultSpeedUp = 3f;

	private Button m_skipHitArea;
	private float m_speedUp;
	private float m_timeScale;
	private bool m_wasActive;

	public SpeedUpSkipGuard(Button skipHitArea, float speedUp = c_defaultSpeedUp)
	{
		m_skipHitArea = skipHitArea;
		m_speedUp = speedUp;
		m_timeScale = Time.timeScale;
		m_wasActive = skipHitArea.gameObject.activeSelf;
		skipHitArea.gameObject.SetActive(true);
		skipHitArea.onClick.AddListener(OnSkip);
	}

	/// <summary>
	/// No guard (null, which a using block accepts) when there is no hit area to tap.
	/// </summary>
	public static SpeedUpSkipGuard Create(Button skipHitArea)
	{
		return skipHitArea != null ? new SpeedUpSkipGuard(skipHitArea) : null;
	}

	private void OnSkip()
	{
		Time.timeScale = m_timeScale * m_speedUp;
	}

	public void Dispose()
	{
		m_skipHitArea.onClick.RemoveListener(OnSkip);
		m_skipHitArea.gameObject.SetActive(m_wasActive);
		Time.timeScale = m_timeScale;
	}
}
