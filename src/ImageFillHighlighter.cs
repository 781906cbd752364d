/*
 * Drives a two-layer fill bar. When the value rises, the highlight image jumps to it at once and
 * the main image catches up. When it falls, the main image jumps and the highlight trails down.
 * One accelerating coroutine moves the trailing image each frame, and m_currentValue tracks
 * whichever image is trailing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ImageFillHighlighter : MonoBehaviour
{
	[SerializeField]
	private Image m_image;
	[SerializeField]
	private Image m_highlightImage;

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
	/// Unity stops coroutines when the object is deactivated.
	/// </summary>
	private void OnDisable()
	{
		// Deactivation stops running coroutines, so drop the handle to allow a new animation later.
		m_context = null;
	}

	public void Value(float value, bool force = false)
	{
		m_targetValue = value;

		if (force)
		{
			m_highlightImage.fillAmount = m_targetValue;
			m_image.fillAmount = m_targetValue;
			m_currentValue = m_targetValue;
		}
		else
		{
			// The leading image jumps to the new value and the other one is left for the coroutine
			// to animate.
			if (m_targetValue > m_currentValue)
				m_highlightImage.fillAmount = m_targetValue;
			else
				m_image.fillAmount = m_targetValue;

			if (m_context == null)
			{
				m_context = StartCoroutine( AnimateValue() );
			}
		}
	}

	private IEnumerator AnimateValue()
	{
		float velocity = m_startVelocity;
		Image slider = null;

		do
		{
			// The direction is rechecked every frame, so the animation can reverse. Example:
			// m_image at 0.5 rising toward 0.8, then Value(0.2) drops m_image to 0.2, and the
			// highlight at 0.8 animates down to 0.2.
			if (m_targetValue > m_currentValue)
				slider = m_image;
			else
				slider = m_highlightImage;

			velocity += m_acceleration * Time.deltaTime;
			// The step starts from the chosen image's own fill, and m_currentValue follows
			// whichever image moved, which sets the direction check on the next frame.
			slider.fillAmount = m_currentValue = Mathf.MoveTowards( slider.fillAmount, m_targetValue, velocity );

			yield return null;
		}
		while (m_currentValue != m_targetValue);

		m_context = null;
	}
}
