/*
 * Flies an element-coloured effect from a monster's skill icon to a board cell and places a new
 * power gem there on arrival. StartTrail creates the gem at once, hidden, and returns it, so the
 * caller has it before the flight ends. SimulateTrail moves along a quadratic Bezier with a random
 * middle point inside the board bounds. On arrival it plays the impact sound, sets the gem into
 * the board, shows it and returns this object to the pool after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class PowerGemEffect : MonoBehaviour
{
	[SerializeField]
	ParticleSystem m_particle = null;

	[SerializeField]
	SmoothTrail m_trail = null;
	
	[SerializeField]
	AnimationCurve m_movement = null;

	[SerializeField]
	ElementalColouring m_colouring = null;

	private Gem m_gem = null;

	public Gem StartTrail(float time, int col, int row, Monster monster)
	{
		Element element = monster.Element;
		if(m_colouring != null)
		{
			m_colouring.CurrentElement = element.Identifier;
		}

		m_particle.startColor = element.Colour;
		gameObject.SetActive(true);
		m_trail.ClearSystem(true);
		m_trail.TrailData.Lifetime = time;

		Skills.ActivatedSkill skill = monster.ActivatedSkills.SelectedSkill;
		float fCharge = skill.CurrentCharge / skill.ChargeAmount;

		int nWorstPowerGemCost = monster.BoardSkills.GetWorstPowerGemCost();
		int nBestPowerGemCost = monster.BoardSkills.GetBestPowerGemCost();

		// The cost moves from worst toward best with the charge ratio, so worst 10, best 3 and a
		// ratio of 0.5 give 10 + (int)(-3.5) = 7.
		int cost = nWorstPowerGemCost + (int)((nBestPowerGemCost - nWorstPowerGemCost) * fCharge);

		// Create a power gem with the cost
		m_gem = SceneSingleton<GemFactory>.Instance.CreatePowerGemFromMatch(cost, col, row, monster);
		m_gem.gameObject.SetActive(false);
		StartCoroutine(SimulateTrail(time, col, row, monster, m_gem));
		return m_gem;
	}

	IEnumerator SimulateTrail(float time, int col, int row, Monster monster, Gem newGem)
	{
		float t = 0.0f;
		Vector3 start = monster.MonstersCard.ActivatedSkill.Icon.transform.position;
		Vector3 end = newGem.transform.position;		
		Rect boardBounds = SceneSingleton<Board>.Instance.GetBoardBounds();
		float randomX = Random.Range(boardBounds.min.x, boardBounds.max.x);
		float randomY = Random.Range(boardBounds.min.y, boardBounds.max.y);
		Vector3 controlPoint = new Vector3(randomX, randomY, 0.0f);
		
		while(t <= 1.0f)
		{
			// time is both the flight length and, at the end, the despawn delay.
			t += Time.deltaTime / time;
			float tt = m_movement.Evaluate(t);
			transform.position = BezierHelper.CalculateBezierPoint(start, controlPoint, end, tt);
			yield return null;
		}

		SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.Board.FinalBlowGemImpact, gameObject);
		SceneSingleton<Board>.Instance.SetGemAtIndex(newGem, col, row);
		newGem.gameObject.SetActive(true);
		SceneSingleton<ObjectPool>.Instance.Despawn(gameObject, time);
	}
}
