/*
 * An animated damage number. DamageNumber sets the text and restarts the base animator effect, and
 * ShowTrail fires the trail animation and clears old trail points.
 */
using UnityEngine;
using UnityEngine.UI;
using PigeonCoopToolkit.Effects.Trails;

public class DamageNumberEffect : AnimatorEffect
{
	[SerializeField]
	Text m_text = null;

	[SerializeField]
	SmoothTrail m_trail = null;

	public Bounds Bounds { get { return m_text.rectTransform.GetWorldSpaceBounds(); } }

	/// <summary>
	/// Hashed once and shared by all instances.
	/// </summary>
	static int s_trailStartTrigger = Animator.StringToHash("TrailStart");

	public void DamageNumber(int damage)
	{
		m_text.text = damage.ToString();
		Start();
	}

	public void ShowTrail()
	{
		m_animator.SetTrigger(s_trailStartTrigger);
		m_trail.ClearSystem(true);
	}
}
