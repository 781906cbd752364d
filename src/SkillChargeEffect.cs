/*
 * Turns matched gems into skill charge for the player's monsters. Charge counts one point per gem
 * for that gem's element and keeps one orb per element, created at the position of the first
 * counted gem. Commit flies those orbs to each alive, uncharged player monster of that element,
 * cloning the orb when several monsters share it. It then destroys unused orbs and clears both
 * arrays. Each flight picks its own randomised duration and charges the monster's selected skill
 * on arrival.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class SkillChargeEffect : MonoBehaviour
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

	Camera m_camera;

	ChargeOrbEffect[] m_chargeOrbs = new ChargeOrbEffect[5];
	int[] m_charge = new int[5];

	void Awake()
	{
		m_camera = Camera.main;
	}

	public void Charge(List<Gem> gems)
	{
		Battle battle = SceneSingleton<Battle>.Instance;
		for(int i = 0; i < gems.Count; ++i)
		{
			Gem gem = gems[i];
			int index = (int)gem.Element.Identifier;

			// Gems whose element has no alive, uncharged player monster add nothing.
			bool bFound = false;
			for(int j = 0; j < battle.PlayerMonsters.Count; ++j)
			{
				Monster monster = battle.PlayerMonsters[j];
				if(monster.Element.Identifier == gem.Element.Identifier && monster.Health.Alive && !monster.ActivatedSkills.SelectedSkill.Charged)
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
            // An earlier gem of the same element may already have made this orb; the count still
            // rises by one per gem, so three Water gems give 3 and one orb.
            ChargeOrbEffect instance = m_chargeOrbs[index];

            if (!instance)
            {
                // Create a new one at the gem's position
                instance = Instantiate(prefab);
                instance.transform.position = gem.transform.position;
                instance.Populate(gem.Element);
                m_chargeOrbs[index] = instance;
            }

            // Update our charge
            m_charge[index]++;
		}
	}

	/// <summary>
	/// Reads the orbs and counts left by earlier Charge calls; a monster whose element has no orb
	/// is skipped.
	/// </summary>
	public void Commit()
	{
		// Create a new list
		List<ChargeOrbEffect> tempOrbs = new List<ChargeOrbEffect>(m_chargeOrbs);

		Battle battle = SceneSingleton<Battle>.Instance;
		for(int i = 0; i < battle.PlayerMonsters.Count; ++i)
		{
			Monster monster = battle.PlayerMonsters[i];
			int index = (int)monster.Element.Identifier;

			// Check our existing orbs
			ChargeOrbEffect instance = m_chargeOrbs[index];

			if(!instance)
			{
		                continue;
			}

			// The first monster of an element takes the stored orb, later ones clone it, and each
			// receives the element's whole charge.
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

				StartCoroutine(ChargeMonsterSkill(monster, instance, m_charge[index]));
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
			// Every slot is cleared, so the next Charge builds fresh orbs.
			m_chargeOrbs[i] = null;
		}

		// Clear our charged
		for(int i = 0; i < m_charge.Length; ++i)
		{
			m_charge[i] = 0;
		}
	}
	
	public IEnumerator ChargeMonsterSkill(Monster monster, ChargeOrbEffect orb, int charge)
	{
		Transform target = monster.MonstersCard.ActivatedSkill.Icon.transform;
		float t = 0.0f;
		Vector3 start = orb.transform.position;
		Vector3 end = target.position;
		Rect boardBounds = SceneSingleton<Board>.Instance.GetBoardBounds();
		float randomX = Random.Range(boardBounds.min.x, boardBounds.max.x);
		float randomY = Random.Range(boardBounds.min.y, boardBounds.max.y);
		float randomZ = Random.Range(0.0f, m_controlPoint.z);
		// Each axis is either random, a board coordinate for x and y or a value from 0 to
		// m_controlPoint.z for z, or the fixed m_controlPoint value.
		Vector3 controlPoint = new Vector3(m_randomX ? randomX : m_controlPoint.x, m_randomY ? randomY : m_controlPoint.y, m_randomZ ? randomZ : m_controlPoint.z);
		// A time of 1 with a variance of 0.2 gives 0.8 to 1.2 seconds; the same value sets the
		// trail lifetime and the later destroy delay.
		float randomTime = m_time + Random.Range(-m_time * m_speedVariance, m_time * m_speedVariance);

		orb.ShowTrail(randomTime);

		while(t <= 1.0f)
		{
			t += Time.deltaTime / randomTime;
			float tt = m_movement.Evaluate(t);
			orb.transform.position = BezierHelper.CalculateBezierPoint(start, controlPoint, end, tt);
			yield return null;
		}

		Destroy(orb.gameObject, randomTime);
		// The charge is applied on arrival, while the orb stays for another randomTime.
		monster.ActivatedSkills.Charge(charge);
	}
}
