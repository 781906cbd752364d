using System.Collections.Generic;

/// <summary>
/// The computer's choice of attacker and target. Each candidate is weighed with the AI definition
/// of its class and difficulty: its damage, critical chance and armour (each as a share of the
/// highest among the candidates), its health share, and whether its element is good, bad or
/// neutral against the other side. The heaviest candidate wins; the first one on a tie.
/// </summary>
public static class MonsterAI
{
	public static Monster GetBestAttacker(List<Monster> attackers, List<Monster> defenders)
	{
		return Heaviest(attackers, attacker => Weigh(attacker.DefinitionBestAttacker, attacker, attackers, BestMatchup(attacker, defenders)));
	}

	public static Monster GetBestTarget(Monster attacker, List<Monster> defenders)
	{
		return Heaviest(defenders, defender => Weigh(attacker.DefinitionBestTarget, defender, defenders, Matchup(attacker, defender)));
	}

	static Monster Heaviest(List<Monster> candidates, System.Func<Monster, float> weigh)
	{
		Monster best = null;
		float bestWeight = float.MinValue;

		for (int i = 0; i < candidates.Count; ++i)
		{
			float weight = weigh(candidates[i]);

			if (weight > bestWeight)
			{
				best = candidates[i];
				bestWeight = weight;
			}
		}

		return best;
	}

	/// <summary>
	/// The weight of one candidate among others; no definition weighs nothing.
	/// </summary>
	public static float Weigh(AI.Definition definition, Monster candidate, List<Monster> candidates, AI.Element matchup)
	{
		if (definition == null)
		{
			return 0.0f;
		}

		float maxDamage = 0.0f;
		float maxCritical = 0.0f;
		float maxArmour = 0.0f;

		for (int i = 0; i < candidates.Count; ++i)
		{
			maxDamage = UnityEngine.Mathf.Max(maxDamage, candidates[i].Stats.CalculatedDamage);
			maxCritical = UnityEngine.Mathf.Max(maxCritical, candidates[i].Stats.CalculatedCriticalChance);
			maxArmour = UnityEngine.Mathf.Max(maxArmour, candidates[i].Stats.CalculatedArmour);
		}

		float weight = definition.Damage * Share(candidate.Stats.CalculatedDamage, maxDamage)
			+ definition.CriticalChance * Share(candidate.Stats.CalculatedCriticalChance, maxCritical)
			+ definition.Armour * Share(candidate.Stats.CalculatedArmour, maxArmour)
			+ definition.Health * candidate.Health.Percentage;

		switch (matchup)
		{
			case AI.Element.Good:
				weight += definition.Good;
				break;
			case AI.Element.Bad:
				weight += definition.Bad;
				break;
			case AI.Element.Neutral:
				weight += definition.Neutral;
				break;
		}

		return weight;
	}

	/// <summary>
	/// Good when the source's element deals more than normal damage to the target's, bad when
	/// less.
	/// </summary>
	public static AI.Element Matchup(Monster source, Monster target)
	{
		float multiplier = source.Element.Multiplier(target.Element);

		if (multiplier > 1.0f)
		{
			return AI.Element.Good;
		}

		return multiplier < 1.0f ? AI.Element.Bad : AI.Element.Neutral;
	}

	/// <summary>
	/// The attacker's best matchup against any of the defenders.
	/// </summary>
	private static AI.Element BestMatchup(Monster attacker, List<Monster> defenders)
	{
		AI.Element best = AI.Element.NULL;

		for (int i = 0; i < defenders.Count; ++i)
		{
			AI.Element matchup = Matchup(attacker, defenders[i]);

			if (matchup == AI.Element.Good || best == AI.Element.NULL || (matchup == AI.Element.Neutral && best == AI.Element.Bad))
			{
				best = matchup;
			}

			if (best == AI.Element.Good)
			{
				break;
			}
		}

		return best;
	}

	private static float Share(float value, float max)
	{
		return max > 0.0f ? value / max : 0.0f;
	}
}
