/*
 * Shows how many shards a monster still needs, with that monster's shard icon. It refreshes when
 * the player's monster data reports a change to the same monster, and setting Monster populates it
 * at once.
 */
using UnityEngine;

public class ShardPricingPopulator : MonoBehaviour
{
	[SerializeField]
	[Header("UI")]
	private SpriteResourceLoader m_currencyIcon;

	[SerializeField]
	private UnityEngine.UI.Text m_currencyValueText;

	[SerializeField]
	private UberButton m_button;

	private Definitions.MonsterDefinition m_monster;

	private PlayerState m_state;

	public Definitions.MonsterDefinition Monster
	{
		get
		{
			return m_monster;
		}
		set
		{
			m_monster = value;
			Populate();
		}
	}

	//----------------------------------------------------------------------------------------------------
	private void OnEnable()
	{
		m_state = MelriLor.Core.Singleton<PlayerState>.Instance;
		m_state.Monsters.MonsterUpdated += OnMonsterUpdated;
	}

	//----------------------------------------------------------------------------------------------------
	private void OnDisable()
	{
		if (m_state)
		{
			m_state.Monsters.MonsterUpdated -= OnMonsterUpdated;
			m_state = null;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public void Populate()
	{
		// Missing shards, e.g. 30 needed and 12 held gives 18; zero or less hides this object,
		// which also runs OnDisable and stops updates until it is enabled again.
		int count = m_monster.Evo.ShardCount - m_monster.Shards;

		gameObject.SetActive(count > 0);

		if (count > 0)
		{
			var manifest = GameManifest.Instance;
			m_currencyIcon.Resource = manifest.Monsters.GetMonster(m_monster.MonsterIdentifier).ShardIcon;
			m_currencyValueText.text = count.ToString();
		}
	}

	//----------------------------------------------------------------------------------------------------
	private void OnMonsterUpdated(Definitions.MonsterDefinition monster)
	{
		// Casting to object compares references, skipping any overloaded equality.
		if ((object)m_monster == (object)monster)
		{
			Populate();
		}
	}
}
