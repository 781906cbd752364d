/*
 * Turns an overkill into skill charge for the side opposite the given player: Human selects the
 * opponent monsters, and any other type selects the player monsters. OverKillCharge can be called
 * several times. It keeps at most one orb per element, placed at the dead monster's position, and
 * adds to that element's total. Commit then flies orbs to the alive, uncharged monsters of that
 * side, destroys unused orbs, clears the state and returns the longest flight time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class OverKillChargeEffect : MonoBehaviour
{
	[SerializeField]
	ChargeOrbEffect[] m_chargeOrbPrefabs = null;

	[SerializeField]
	[Header("Trail Parameters")]
	Vector3 m_controlPoint = Vector3.zero;
	
	[SerializeField]
	bool m_randomX = false;

	[SerializeField]
	bool m_randomY = false;

	[SerializeField]
	bool m_randomZ = false;

	[SerializeField]
	AnimationCurve m_movement = null;
	
	[SerializeField]
	float m_time = 0.0f;
	
	[SerializeField]
	float m_speedVariance = 0.0f;
	
	Player.Type m_player = Player.Type.Human;

	/// <summary>
	/// Both arrays have one slot per element type, are indexed by Element.Type, and carry state
	/// from OverKillCharge to Commit.
	/// </summary>
	ChargeOrbEffect[] m_chargeOrbs = new ChargeOrbEffect[5];
	int[] m_charge = new int[5];

	public void OverKillCharge(Monster deadMonster, Player.Type player, int chargeValue)
	{
		m_player = player;
		Battle battle = SceneSingleton<Battle>.Instance;
		List<Monster> monsters;
		if(m_player == Player.Type.Human)
		{
			monsters = battle.OpponentMonsters;
		}
		else
		{
			monsters = battle.PlayerMonsters;
		}
		// For every monster the inner loop checks its element over the whole list; each element
		// is handled only once per call.
		bool[] handled = new bool[m_charge.Length];
		for(int i = 0; i < monsters.Count; ++i)
		{
			Monster monster = monsters[i];
			int index = (int)monster.Element.Identifier;
			if(handled[index])
			{
				continue;
			}
			handled[index] = true;

			// An element gets an orb and charge only if some monster of that element is alive and
			// not yet charged.
			bool bFound = false;
			for(int j = 0; j < monsters.Count; ++j)
			{
				Monster matchMonster = monsters[j];
				if(matchMonster.Element.Identifier == monster.Element.Identifier && matchMonster.Health.Alive && !matchMonster.ActivatedSkills.SelectedSkill.Charged)
				{
					bFound = true;
					break;
				}
			}			

			if(!bFound)
			{
				continue;
			}

			// Grab our orb prefab at our index to use
			ChargeOrbEffect prefab = m_chargeOrbPrefabs[index];
            ChargeOrbEffect instance = m_chargeOrbs[index];

            if (!instance)
            {
                // Create a new one at the dead monster's position
                instance = Instantiate(prefab);
                instance.transform.position = deadMonster.transform.position;
                instance.Populate(monster.Element);
                // A later call for the same element reuses this orb and only adds charge.
                m_chargeOrbs[index] = instance;
            }

            // Update our charge
            m_charge[index] += chargeValue;
		}
	}

	public float Commit()
	{
		float chargeTime = 0.0f;

		// Create a new list
		List<ChargeOrbEffect> tempOrbs = new List<ChargeOrbEffect>(m_chargeOrbs);

		Battle battle = SceneSingleton<Battle>.Instance;
		List<Monster> monsters;
		if(m_player == Player.Type.Human)
		{
			monsters = battle.OpponentMonsters;
		}
		else
		{
			monsters = battle.PlayerMonsters;
		}
		for(int i = 0; i < monsters.Count; ++i)
		{
			Monster monster = monsters[i];
			int index = (int)monster.Element.Identifier;

			// Check our existing orbs
			ChargeOrbEffect instance = m_chargeOrbs[index];

			if(!instance)
			{
		                continue;
			}

			// The first monster of an element takes the stored orb, later ones such as a second
			// Fire monster get a clone, and each one receives the element's full charge.
			if(monster.Health.Alive && !monster.ActivatedSkills.SelectedSkill.Charged)
			{
			        // Swap index from tempOrbs with our instance, this way we can simply destroy off those that are not used after finishing
			        if(!tempOrbs[index])
				{
				        instance = Instantiate(instance);
				}
				else
				{
				        tempOrbs[index] = null;
				}

				// The flight time varies around m_time, so a time of 1 with a variance of 0.2
				// gives 0.8 to 1.2 seconds.
				float orbTime = m_time + Random.Range(-m_time * m_speedVariance, m_time * m_speedVariance);
				StartCoroutine(ChargeMonsterSkill(monster, instance, m_charge[index], orbTime));

				if(chargeTime < orbTime)
				{
					chargeTime = orbTime;
				}
			}
		}

		// Now destroy old ones
		for(int i = 0; i < tempOrbs.Count; ++i)
		{
			ChargeOrbEffect instance = tempOrbs[i];
			if(instance)
			{
				Destroy(instance.gameObject);
			}
			// Every slot is cleared, so the next OverKillCharge starts with no orbs.
			m_chargeOrbs[i] = null;
		}

		// Clear our charged
		for(int i = 0; i < m_charge.Length; ++i)
		{
			m_charge[i] = 0;
		}

		return chargeTime;
	}
	
	public IEnumerator ChargeMonsterSkill(Monster monster, ChargeOrbEffect orb, int charge, float duration)
	{
		Transform target = monster.MonstersCard.ActivatedSkill.Icon.transform;
		float t = 0.0f;
		Vector3 start = orb.transform.position;
		Vector3 end = target.position;
		Rect boardBounds = SceneSingleton<Board>.Instance.GetBoardBounds();
		float randomX = Random.Range(boardBounds.min.x, boardBounds.max.x);
		float randomY = Random.Range(boardBounds.min.y, boardBounds.max.y);
		float randomZ = Random.Range(0.0f, m_controlPoint.z);
		// Each axis of the curve's middle point is either random, a board coordinate for x and y
		// or a value from 0 to m_controlPoint.z for z, or the fixed m_controlPoint value.
		Vector3 controlPoint = new Vector3(m_randomX ? randomX : m_controlPoint.x, m_randomY ? randomY : m_controlPoint.y, m_randomZ ? randomZ : m_controlPoint.z);

		orb.ShowTrail(duration);

		while(t <= 1.0f)
		{
			t += Time.deltaTime / duration;
			float tt = m_movement.Evaluate(t);
			orb.transform.position = BezierHelper.CalculateBezierPoint(start, controlPoint, end, tt);
			yield return null;
		}

		// The orb stays for another duration after arriving before it is destroyed, while the
		// charge is applied at once.
		Destroy(orb.gameObject, duration);
		monster.ActivatedSkills.Charge(charge);
	}
}
