/*
 * Shows how much of a price's currency the player holds, not the price itself. UpdateTotalCurrency
 * scans the definition for currencies with a positive count and takes the icon from the game
 * manifest. The amount comes from the online player service's wallet and inventory and is written
 * as "x" followed by the number.
 */
using MelriLor.Core;
using UnityEngine;

public class TotalCurrencyPopulator : MonoBehaviour {
	[SerializeField]
	[Header("UI")]
	private SpriteResourceLoader m_currencyIcon;

	[SerializeField]
	private UnityEngine.UI.Text m_currencyValueText;

	public void UpdateTotalCurrency(Definitions.PricingDefinition pricing) {
		if (pricing == null) {
			return;
		}

		SpriteResource icon = null;
		int value = 0;

		GetPricingInfo(pricing, ref icon, ref value);

		// Without a priced currency the icon keeps its old sprite and the label reads x 0.
		if (icon) {
			m_currencyIcon.Resource = icon;
		}

		m_currencyValueText.text = "x " + value;
	}

	private void GetPricingInfo(Definitions.PricingDefinition pricing, ref SpriteResource icon, ref int value) {
		// Call order matters: the last currency with a positive count wins, e.g. a price in soft
		// currency and health potions shows the health potion icon and holding.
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

	private void GetPricingResource(RewardsManifest.CurrencyType type, int count, ref SpriteResource resource, ref int value) {
		if (count > 0) {
			var manifest = GameManifest.Instance;
			if (manifest) {
				resource = manifest.Rewards.GetCurrencyByIdentifier(type, false);

				// Fetched for each matching currency; amounts come from the online player record
				// and are cast to int.
				var players = MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PlayerService>();

				// Faction keys and alliance material have no case, so they set the icon but leave
				// value from an earlier match or 0; e.g. a price of 2 health potions with 5 held
				// shows x 5.
				switch (type) {
				case RewardsManifest.CurrencyType.PotionsBoost: value = (int)players.Player.Inventory.MonsterStatPotions; break;
				case RewardsManifest.CurrencyType.PotionsHealth: value = (int)players.Player.Inventory.HealthPotions; break;
				case RewardsManifest.CurrencyType.PotionsXP: value = (int)players.Player.Inventory.MonsterXpPotions; break;
				case RewardsManifest.CurrencyType.PremiumCurrency: value = (int)players.Player.Wallet.PremiumCurrency; break;
				case RewardsManifest.CurrencyType.SocialCurrency: value = (int)players.Player.Wallet.SocialCurrency; break;
				case RewardsManifest.CurrencyType.SoftCurrency: value = (int)players.Player.Wallet.SoftCurrency; break;
				case RewardsManifest.CurrencyType.AllianceCurrency: value = (int)players.Player.Wallet.AllianceCurrency; break;
				}
			}
		}
	}
}
