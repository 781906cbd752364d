/*
 * One raid opponent row: alias, level, defeated or under-attack state, attack button and a row of
 * monster icons. Populate gets the opponent and the owning populator, builds monster definitions
 * and sets which parts are visible. Unscouted opponents show generic element icons from
 * RaidOpponentIconData, while scouted ones show real avatar portraits. Attack presses go back to
 * the populator, which can mark the row as loading.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM.Online;

public class RaidOpponentEntry : MonoBehaviour
{
	///--------------------------------------------------------------------------------------------
	#region UI

	[Header("UI")]

	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private MelriLor.UI.SmartText m_aliasText;

	[SerializeField]
	private RaidOpponentIconData m_iconData;

	[SerializeField]
	private List<GameObject> m_iconNodes = new List<GameObject>();

	[SerializeField]
	private Text m_defeatedText;

	[SerializeField]
	private Text m_defeatedBy;

	[SerializeField]
	private GameObject m_monstersContainer;

	[SerializeField]
	private UberButton m_button;

	public Button ButtonAttack;
	public GameObject Defeated;

	public GameObject Attacking;

	public Text AttackingName;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region properties

	private LabOpponentPopulator m_context;
	private RaidOpponent m_raidOpponent;
	/// <summary>
	/// Definitions built from opponent.Monsters; each index lines up with the icon node of the same
	/// index.
	/// </summary>
	private List<Definitions.MonsterDefinition> m_monsters = new List<Definitions.MonsterDefinition>();

	public RaidOpponent RaidOpponent
	{
		get { return m_raidOpponent; }
	}
	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Unity lifecycle

	private void OnEnable()
	{
		// The listener is added on enable and removed on disable, so clicks are handled only while
		// the row is active and a re-enable does not register a second handler.
		ButtonAttack.onClick.AddListener(OnAttackPressed);
	}

	private void OnDisable()
	{
		ButtonAttack.onClick.RemoveListener(OnAttackPressed);
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	#region Public Methods

	public void Populate(LabOpponentPopulator context, RaidOpponent opponent)
	{
		m_context = context;
		m_raidOpponent = opponent;

		// create mosnter definitions
		opponent.Monsters.ForEach(o => m_monsters.Add(MonsterFactory.CreateMonsterDefinition(o)));

		bool isSpectating = context.IsSpectating();
		// A positive BattlingUserId means another user is fighting this opponent now.
		bool isBeingAttacked = opponent.BattlingUserId > 0;

		// Visibility rules: defeated shows only the defeated marker; under attack shows the
		// attacker; the attack button needs the opponent to be neither defeated nor under attack
		// and the player not spectating; monsters show when neither defeated nor under attack.
		Defeated.SetActive(opponent.Defeated);
		Attacking.SetActive(!opponent.Defeated && isBeingAttacked);
		// The attacker name is set even when the attacking marker is hidden, and it falls back to
		// the placeholder alias when the id is not an alliance member.
		AttackingName.text = GetAttackingAlias(opponent.BattlingUserId);
		ButtonAttack.gameObject.SetActive(!opponent.Defeated && !isBeingAttacked && !isSpectating);
		m_monstersContainer.SetActive(!opponent.Defeated && !isBeingAttacked);

		m_aliasText.text = opponent.VIP ? string.Format("{0}<img=vip/>", opponent.Alias) : opponent.Alias;
		m_levelText.text = opponent.Level.ToString();

		if (opponent.Defeated)
		{
			m_defeatedText.UpdateParameters(string.Empty);
			m_defeatedBy.text = opponent.DefeatedBy;
		}

		// m_iconNodes is indexed by monster, so it needs at least as many nodes as the opponent
		// has monsters.
		for (int i = 0; i < m_monsters.Count; ++i)
		{
			if (!opponent.Scouted)
			{
				// For unscouted opponents only a generic prefab based on health and element is
				// shown, and a monster with no prefab gets no icon.
				GameObject resourcePrefab = m_iconData.GetPrefabForMonster(m_monsters[i]);
				if (resourcePrefab != null)
				{
					GameObject iconResource = Instantiate<GameObject>(resourcePrefab);
					iconResource.transform.SetParent(m_iconNodes[i].transform, false);
				}
			}
			else
			{
				// Scouted opponents show each monster's own avatar portrait through the node's
				// resource loader.
				m_iconNodes[i].GetComponent<GameObjectResourceLoader>().Resource = m_monsters[i].Payload.GetGraphics(m_monsters[i]).AvatarPortrait;
			}
		}
	}

	public string GetAttackingAlias(int id)
	{
		MM.Online.AllianceMember member = MelriLor.Core.Singleton<PlayerState>.Instance.Alliance.GetMemberWithID(id);

		if (member != null)
		{
			return member.Alias;
		}
		// Returned for any id not found among the current alliance members, including 0.
		return "Unknown Ghost";
	}

	private void OnAttackPressed()
	{
		m_context.OnAttackPressed(this);
	}

	public void SetLoading(bool loading)
	{
		// Switches the attack button between the loading state and normal.
		m_button.ButtonState = loading ? ButtonType.Loading : ButtonType.Normal;
	}

	#endregion
}
