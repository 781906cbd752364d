/*
 * Moves this pooled effect along a Bezier curve from one transform's position to another's while a
 * trail follows, then returns it to the pool. Show disables the animator and children, activates
 * the object and starts the coroutine, which re-enables them at the start position so the trail
 * begins there. The move lasts m_duration, shaped by m_interpolationCurve, and a further wait of
 * m_duration, matching the trail lifetime, lets the trail fade before despawn.
 */
using System.Collections;

using UnityEngine;

using PigeonCoopToolkit.Effects.Trails;

public class DamageTrailEffect : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve m_interpolationCurve;

	[SerializeField]
	private Animator m_animator;

	[SerializeField]
	private SmoothTrail m_trail;

	[SerializeField]
	private GameObject[] m_childObjects;

	[SerializeField]
	private float m_duration = 0.25f;

	public float Duration
	{
		get { return m_duration; }
	}

	public void Show(Transform from, Transform target)
	{
		m_animator.enabled = false;
		for (int i = 0; i < m_childObjects.Length; i++)
		{
			m_childObjects[i].SetActive(false);
		}

		gameObject.SetActive(true);

		StartCoroutine(DoTrailEffect(from, target));
	}

	private IEnumerator DoTrailEffect(Transform from, Transform target)
	{
		transform.position = from.position;
		m_animator.enabled = true;
		for(int i=0; i<m_childObjects.Length; i++)
		{
			m_childObjects[i].SetActive(true);
		}
		m_trail.ClearSystem(true);
		m_trail.TrailData.Lifetime = m_duration;

		float startTime = Time.time;
		float invDuration = 1.0f / m_duration;
		float t = 0;

		Vector3 start = from.position;
		Vector3 end = target.position;
		Vector3 controlPoint = new Vector3(end.x, start.y, (end.z + start.z) * 0.5f);

		while (t < 1)
		{
			t = (Time.time - startTime) * invDuration;

			float tt = m_interpolationCurve.Evaluate(t);
			transform.position = BezierHelper.CalculateBezierPoint(start, controlPoint, end, tt);

			yield return null;
		}

		yield return new WaitForSeconds(m_duration);

		SceneSingleton<ObjectPool>.Instance.Despawn(gameObject);
	}
}
