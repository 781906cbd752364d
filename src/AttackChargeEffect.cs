/*
 * Builds a charged damage total from successive gem hits, showing a damage number each time, then
 * flies the last number along a curve to the player monster and hands the total over. Charge adds
 * damage, stops the previous number and spawns a new one, choosing its prefab by the highest
 * m_damageLevels threshold reached. Commit needs at least one prior Charge because it moves
 * m_previousNumber; at the end it charges the attacker, resets the total and returns this object
 * to the pool.
 */
using System;
using System.Collections;

using UnityEngine;


public class AttackChargeEffect : MonoBehaviour
{
	[SerializeField]
	[Header("Damage Numbers")]
	private DamageNumberEffect[] m_damageNumberPrefabs;

	[SerializeField]
	private int[] m_damageLevels;

	[SerializeField]
	[Header("Trail Parameters")]
	private Vector3 m_controlPoint;

	[SerializeField]
	private bool m_randomX;

	[SerializeField]
	private bool m_randomY;

	[SerializeField]
	private bool m_randomZ;

	[SerializeField]
	private AnimationCurve m_movement;

	[SerializeField]
	private float m_time;

	[SerializeField]
	private float m_speedVariance;

	private Camera m_camera;
	private int m_damage;
	private DamageNumberEffect m_previousNumber;

	private void Awake()
	{
		m_camera = Camera.main;
	}

	public void Charge(Gem center, float damage)
	{
		if (m_previousNumber)
		{
			m_previousNumber.Stop();
		}

		m_damage += (int)damage;
		DamageNumberEffect damageChargePrefab = m_damageNumberPrefabs[0];

		var totalPrefabs = Mathf.Min(m_damageLevels.Length, m_damageNumberPrefabs.Length);
		// Index 0 is the default, so thresholds are checked from 1; with levels {0, 10, 25} and a
		// total of 12, prefab 1 is used.
		for (int i = 1; i < totalPrefabs; i++)
		{
			if (m_damage >= m_damageLevels[i])
			{
				damageChargePrefab = m_damageNumberPrefabs[i];
			}
		}
		
		var newNumber = Instantiate(damageChargePrefab);
		newNumber.transform.position = center.transform.position;
		newNumber.DamageNumber(m_damage);

		m_previousNumber = newNumber;
	}

	public IEnumerator Commit()
	{
		Monster monster = SceneSingleton<Battle>.Instance.PlayerMonster;
		var damagePos = monster.Populator.DamageNumberLocator;

		m_previousNumber.ShowTrail();

		float t = 0;
		Vector3 start = m_previousNumber.transform.position;
		Vector3 end = damagePos.position;

		var boardBounds = SceneSingleton<Board>.Instance.GetBoardBounds();

		var randomX = UnityEngine.Random.Range(boardBounds.min.x, boardBounds.max.x);
		var randomY = UnityEngine.Random.Range(boardBounds.min.y, boardBounds.max.y);
		var randomZ = UnityEngine.Random.Range(0, m_controlPoint.z);

		Vector3 controlPoint = new Vector3(
			m_randomX ? randomX : m_controlPoint.x,
			m_randomY ? randomY : m_controlPoint.y,
			m_randomZ ? randomZ : m_controlPoint.z);

		// The duration varies by up to m_speedVariance of m_time either way; with m_time 1 and
		// variance 0.2, it lands between 0.8 and 1.2 seconds.
		float randomTime = m_time + UnityEngine.Random.Range(-m_time * m_speedVariance, m_time * m_speedVariance);

		while (t < 1)
		{
			t += Time.deltaTime / randomTime;
			float tt = m_movement.Evaluate(t);
			m_previousNumber.transform.position = BezierHelper.CalculateBezierPoint(start, controlPoint, end, tt);
			Vector3 pos = m_camera.WorldToScreenPoint(m_previousNumber.transform.position);
			yield return null;
		}

		monster.Attacker.Charge(m_damage);
		m_damage = 0;

		m_previousNumber.Stop();
		m_previousNumber = null;
		SceneSingleton<ObjectPool>.Instance.Despawn(gameObject);
	}
}
