using System.Collections;
using System.Collections.Generic;
using Blocks;
using Definitions;
using UnityEngine;

namespace Blocks
{
	/// <summary>
	/// A defensive behaviour is one that will effect the board using a special behaviour prototype.
	/// 
	/// E.g. the infection behaviour, spreads after X turns        
	/// </summary>
	public class DefensiveBehaviour : BlockBehaviour
	{
		// How many taps (turns) until this gem pops
		private int m_tapsTillActive = 1;
		private DefensiveSkillDefinition m_definition;


		public BlockBehaviour Construct(Block owner, DefensiveSkillDefinition definition)
		{
			base.Construct(owner);

			m_definition = definition;
			m_tapsTillActive = m_definition.TurnWarnings;
			// A shaped effect locks the gem; MatchingAllowed is forced on either way.
			m_owner.Locked = definition.IsShaped;
			m_owner.MatchingAllowed = true; // This allow gem to still be taped
			// Shows the starting countdown, e.g. TurnWarnings 3 shows sprite 3.
			UpdateTurnDelayNumber();

			// Listen in for completion of actions in the board.
			SceneSingleton<Board>.Instance.Matching.MatchFinished += OnTapFinished;

			return this;
		}

		public override void DestroyBehaviour()
		{
			// Stop listening for completion of actions.
			SceneSingleton<Board>.Instance.Matching.MatchFinished -= OnTapFinished;

			// Unsubscribed first so no OnTapFinished arrives after the behaviour is removed.
			base.DestroyBehaviour();
		}

		public void OnTapFinished(int gemCount)
		{
			--m_tapsTillActive;

			// Listening stops on firing, so later matches before removal do not start the effect again.
			if (m_tapsTillActive <= 0)
			{
				SceneSingleton<Board>.Instance.Matching.MatchFinished -= OnTapFinished;
				m_owner.Gem.StartCoroutine(ApplyDefensiveEffect ());
			}
			else
			{	
				UpdateTurnDelayNumber();
			}
		}

		public void UpdateTurnDelayNumber()
		{
			if (m_iconInstance != null)
			{
				DecayNumber decayNumber = m_iconInstance.GetComponentInChildren<DecayNumber>(); // Components are slow check before accessing
				if (decayNumber != null)
				{
					if (m_tapsTillActive == 0)
					{
						decayNumber.Hide();
					}
					else
					{
						decayNumber.SetNumber(m_tapsTillActive);
					}
				}
			}
		}

		public  IEnumerator ApplyDefensiveEffect() 
		{
			yield return PlayDefensivePopFX();
			yield return LaunchDefensiveEffect();
		}

		public IEnumerator PlayDefensivePopFX()
		{
			SkillFX();

			// Only shaped effects pop the gem; an unshaped one keeps it and only swaps its
			// behaviour.
			if (m_definition.IsShaped)
			{
				m_owner.Gem.SetPop();
				yield return new WaitForSeconds(m_popWaitTime);
			}

			DetachIcon();
		}

		public IEnumerator LaunchDefensiveEffect()
		{
			BlockBehaviour prototypeBehaviour = SceneSingleton<GemFactory>.Instance.GetBehaviour(m_definition.EffectType);

			// If the effect should be shaped then replicate this gem into all gems involved in matches.
			if (m_definition.IsShaped)
			{
				List<Gem> matched = new List<Gem>();
				m_owner.FindMatches(matched, false);

				Board board = SceneSingleton<Board>.Instance;
				board.FilterMatches(matched);
				// A fresh gem of the same element is built to take this cell once this gem is
				// destroyed.
				Gem replacedGem = RecreateReplacedGem();

				if (replacedGem != null)
				{
					// Added to the list so the new gem also receives the effect.
					matched.Add(replacedGem);
				}

				for (int i = 0; i < matched.Count; ++i)
				{
					// Spread gem types only to regular layout blocks and avoid gems that have pre-existing behaviours
					Gem gem = matched[i];
					if (gem != m_owner.Gem && !gem.Block.HasSpecialBehaviour)
					{
						// Unlike plain spreading, power gems are not skipped here.
						gem.Block.Behaviour = GameObject.Instantiate(prototypeBehaviour).Construct(gem.Block);
					}
				}

				DestroyGem();

				if (replacedGem != null)
				{
					// Set on the board only after DestroyGem so clearing the old gem does not
					// clear the new one.
					board.SetGemAtIndex(replacedGem, replacedGem.Column, replacedGem.Row);
				}
			}
			else // replicate gem into this square only
			{
				// The old behaviour is removed first so its listener and state restore happen
				// before the new one saves state.
				DestroyBehaviour();
				m_owner.Behaviour = GameObject.Instantiate(prototypeBehaviour).Construct(m_owner);
			}

			yield break;
		}

		private Gem RecreateReplacedGem()
		{			
			if (m_definition.IsShaped)
			{
				int column = m_owner.Gem.Column;
				int row = m_owner.Gem.Row;

				// recreate the gem hat used to be under this game behaviour
				Vector3 spawnPos = SceneSingleton<Board>.Instance.GetSpawnPosition(column, row);
				GameObject newGemObj = SceneSingleton<GemFactory>.Instance.Create(spawnPos, Quaternion.identity, column, row, m_owner.Gem.Element);
				Gem newGem = newGemObj.GetComponent<Gem>();
				return newGem;
			}

			return null;
		}

		public override string ToString ()
		{
			return string.Format ("[DefensiveBehaviour]");
		}
	}
}
