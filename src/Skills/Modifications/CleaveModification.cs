/*
 * Adds cleave to the target and removes it when the combat phase of the target's side ends. Apply
 * subscribes to PlayerCombatPhaseEnded and accumulates the amount. CombatEnded asks the target's
 * skills to remove this modification when the ending player's monster is the target. Remove then
 * subtracts the total and unsubscribes.
 */
using Skills.Modifications;

namespace Skills.Modifications
{
	public class CleaveModification : SkillModification
	{
		/// <summary>
		/// Resolved in a field initializer, so the Battle singleton must exist when this
		/// modification is created.
		/// </summary>
		private BattleFlow flow = SceneSingleton<Battle>.Instance.GetComponent<BattleFlow>();
		private float m_amount = 0;
		
		protected override void Apply()
		{
			flow.PlayerCombatPhaseEnded += CombatEnded;
			
			float value = Behaviour.Definition.Cleave;
			
			m_amount += value;
			m_target.CombatBehaviours.Cleave += value;
			
			MM.Log.DebugGreen("Skill: Cleave: {0}", m_target.Definition.LocalizedName);
		}

		protected override void Remove()
		{
			// Checks the target with Unity's object test, which is false once the monster has been
			// destroyed.
			if (m_target)
			{
				m_target.CombatBehaviours.Cleave -= m_amount;
				m_amount = 0;
				
				flow.PlayerCombatPhaseEnded -= CombatEnded;
			}
		}
		
		private void CombatEnded(Player player)
		{
			Monster monster;
			
			// Picks the battle's monster for the player whose phase ended.
			if (player.PlayerType == Player.Type.Human)
			{
				monster = SceneSingleton<Battle>.Instance.PlayerMonster;
			}
			else
			{
				monster = SceneSingleton<Battle>.Instance.OpponentMonster;
			}
			
			if (m_target == monster)
			{
				m_target.Skills.RemoveModification(this);
			}
		}
	}
}
