/*
 * Animates an Image's fillAmount toward a target with accelerating speed. Value stores the target
 * and starts one coroutine if none is running. The coroutine rereads m_targetValue every frame, so
 * later calls just retarget it. Passing force jumps straight to the value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageFillAnimator : MonoBehaviour
{
	[SerializeField]
	private Image m_image;

	[SerializeField]
	private float m_startVelocity = 0.05f;
	[SerializeField]
	private float m_acceleration = 0.4f;

	private float m_currentValue;
	private float m_targetValue;

	private Coroutine m_context;

	private void Awake()
	{
		if (m_image)
		{
			m_currentValue = m_image.fillAmount;
		}
	}

	/// <summary>
	/// Clearing the handle lets the next Value call start a new animation.
	/// </summary>
	private void OnDisable()
	{
		// Unity stops running coroutines when the object is deactivated.
		m_context = null;
	}

	public void Value(float value, bool force = false)
	{
		m_targetValue = value;

		if (force)
		{
			m_image.fillAmount = m_targetValue;
			m_currentValue = m_targetValue;
		}
		else if (m_context == null)
		{
			// Only one animation runs at a time; a new target while one runs is picked up by the
			// running loop.
			m_context = StartCoroutine( AnimateValue() );
		}
	}

	private IEnumerator AnimateValue()
	{
		float velocity = m_startVelocity;

		do
		{
			// Velocity is a per-frame step in fill units that is not scaled by deltaTime: it
			// starts at 0.05 per frame and grows by about 0.0067 each frame at 60 fps.
			velocity += m_acceleration * Time.deltaTime;
			m_image.fillAmount = m_currentValue = Mathf.MoveTowards( m_image.fillAmount, m_targetValue, velocity );

			yield return null;
		}
		while (m_currentValue != m_targetValue);

		m_context = null;
	}
}
