/*
 * Fills a sell-price label with the icon and amount a priced item yields, using the same
 * one-currency pick as the purchase button but without quantity or affordability. Populate formats
 * the amount with thousand separators and places it into the configured format string.
 */
using UnityEngine;

public class ButtonSellPopulator : MonoBehaviour
{
	[SerializeField]
	[Header("UI")]
	private SpriteResourceLoader m_currencyIcon;

	[SerializeField]
	private UnityEngine.UI.Text m_currencyValueText;

	[SerializeField]
	private string m_currencyTextFormatString = "+{0}";

	private void Awake()
	{
		// Starts with no icon so nothing stale shows before Populate runs.
		m_currencyIcon.Resource = null;
	}

	public void Populate(Definitions.PricingDefinition pricing)
	{
		if (pricing == null)
		{
			return;
		}

		SpriteResource icon = null;
		int value = 0;

		GetPricingInfo(pricing, ref icon, ref value);

		// When no currency has a positive count the icon is left as it was and the label shows a
		// zero amount.
		if (icon)
		{
			m_currencyIcon.Resource = icon;
		}

		string formatedValue = LocalizationUtils.FormatThousandSeperator(value);
		m_currencyValueText.text = string.Format(m_currencyTextFormatString, formatedValue);
	}

	private void GetPricingInfo(Definitions.PricingDefinition pricing, ref SpriteResource icon, ref int value)
	{
		GetPricingResource(RewardsManifest.CurrencyType.PremiumCurrency, pricing.PremiumCurrency, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.SoftCurrency, pricing.SoftCurrency, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.SocialCurrency, pricing.SocialCurrency, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.AllianceMaterial, pricing.AllianceMaterial, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.AllianceCurrency, pricing.AllianceCurrency, ref icon, ref value);

		GetPricingResource(RewardsManifest.CurrencyType.FactionKeysRed, pricing.FactionKeysRed, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.FactionKeysBlue, pricing.FactionKeysBlue, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.FactionKeysGreen, pricing.FactionKeysGreen, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.FactionKeysYellow, pricing.FactionKeysLight, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.FactionKeysPurple, pricing.FactionKeysDark, ref icon, ref value);

		GetPricingResource(RewardsManifest.CurrencyType.PotionsHealth, pricing.PotionsHealth, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.PotionsBoost, pricing.PotionsBoost, ref icon, ref value);
		GetPricingResource(RewardsManifest.CurrencyType.PotionsXP, pricing.PotionsXP, ref icon, ref value);
	}

	private void GetPricingResource(RewardsManifest.CurrencyType type, int count, ref SpriteResource resource, ref int value)
	{
		if (count > 0)
		{
			var manifest = GameManifest.Instance;
			if (manifest)
			{
				resource = manifest.Rewards.GetCurrencyByIdentifier(type, false);
				value = count;
			}
		}
	}
}
