/*
 * One faction's raid key counter. Populate picks that faction's key currency icon, shows either a
 * READY label or a keys-over-cost count, and switches between the amount display and the attack
 * control. The stored hub context and faction are later used to start an attack.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class RaidAttackKeyItem : MonoBehaviour
{
	public Text KeysText;
	public GameObject Interactable;

	[SerializeField]
	private SpriteResourceLoader m_resourceLoader;

	[SerializeField]
	private GameObject m_amountContainer;

	[SerializeField]
	private GameObject m_exclamation;

	private AllianceHubContext m_context;
	private MM.Online.FactionType m_factionType;

	public void Populate(AllianceHubContext context, MM.Online.FactionType factionType, long keys, long cost, bool attackEnabled)
	{
		m_context = context;
		m_factionType = factionType;

		// Red keys are the default, so a faction not listed below still gets the red key icon.
		RewardsManifest.CurrencyType currencyType = RewardsManifest.CurrencyType.FactionKeysRed;
		switch (m_factionType)
		{
			case MM.Online.FactionType.Red:
				currencyType = RewardsManifest.CurrencyType.FactionKeysRed;
				break;
			case MM.Online.FactionType.Blue:
				currencyType = RewardsManifest.CurrencyType.FactionKeysBlue;
				break;
			case MM.Online.FactionType.Green:
				currencyType = RewardsManifest.CurrencyType.FactionKeysGreen;
				break;
			case MM.Online.FactionType.Dark:
				currencyType = RewardsManifest.CurrencyType.FactionKeysPurple;
				break;
			case MM.Online.FactionType.Light:
				currencyType = RewardsManifest.CurrencyType.FactionKeysYellow;
				break;
		}

		string keyCount = string.Empty;

		// READY shows only when there are enough keys but attack is not enabled; otherwise the
		// text reads keys/cost, for example 2 keys against a cost of 5 gives "2/5".
		if (cost <= keys && !attackEnabled)
		{
			keyCount = MelriLor.Core.Singleton<Localization>.Instance.Translate("READY");
		}
		else
		{
			keyCount = string.Format("{0}/{1}", keys, cost);
		}

		KeysText.text = keyCount;

		SpriteResource currencySprite = GameManifest.Instance.Rewards.GetCurrencyByIdentifier(currencyType, true);
		m_resourceLoader.Resource = currencySprite;

		// Attack is offered only when keys cover the cost and the caller enables attack: with 5
		// keys, cost 3 and attack enabled, the interactable and exclamation show and the amount is
		// hidden.
		bool enableAttack = cost <= keys && attackEnabled;

		m_amountContainer.SetActive(!enableAttack);
		Interactable.SetActive(enableAttack);
		m_exclamation.SetActive(enableAttack);
	}

	public void OnInitiateAttack()
	{
		// Uses the context and faction saved by Populate, so Populate must run first.
		StartCoroutine(m_context.OnInitiateAttackPressed(m_factionType));
	}
}
