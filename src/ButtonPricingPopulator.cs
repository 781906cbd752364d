/*
 * Shows a price on a purchase button and keeps the button's state in step with what the player can
 * afford. RefreshPricing looks up the definition by PriceType and hands it to Populate. Populate
 * caches it, picks one currency's icon and amount, multiplies the amount by the quantity and
 * toggles the free and cost views. RefreshState then sets the button to Inactive or to
 * PricingButtonType, and it runs again whenever the wallet or inventory raises its update event
 * while the component is enabled.
 */
using UnityEngine;

public class ButtonPricingPopulator : MonoBehaviour
{
	/// <summary>
	/// Definitions of this type are cached by Populate, which then returns before drawing anything
	/// or refreshing the button state.
	/// </summary>
	private const string IAPType = "IAP";

	[SerializeField]
	private ButtonType m_pricingButtonType = ButtonType.CTA;

	[SerializeField]
	[Header("UI")]
	private SpriteResourceLoader m_currencyIcon;

	[SerializeField]
	private UnityEngine.UI.Text m_currencyValueText;

	[SerializeField]
	private GameObject m_free;

	[SerializeField]
	private GameObject m_cost;

	[SerializeField]
	private UberButton m_button;

	/// <summary>
	/// Key into PricingDatabase; setting it through PriceType reloads the display, while editing
	/// the field directly does not.
	/// </summary>
	[SerializeField]
	private string m_priceType;

	[Header("Pricing")]
	[SerializeField]
	private int m_quantity = 1;

	private Definitions.PricingDefinition m_pricing;

	private PlayerState m_state;

	public UberButton UberButton
	{
		get { return m_button; }
	}

	public ButtonType PricingButtonType
	{
		get { return m_pricingButtonType; }
		set { m_pricingButtonType = value; }
	}

	public string PriceType
	{
		get { return m_priceType; }
		set
		{
			m_priceType = value;
			RefreshPricing();
		}
	}

	public int PriceQuantity
	{
		get { return m_quantity; }
		set
		{
			m_quantity = value;
			RefreshPricing();
		}
	}

	public bool RequiresPremiumCurrency
	{
		// True when the price asks for any premium currency; RefreshState keeps such buttons
		// active even when the player cannot afford them.
		get { return PricingDefinition.PremiumCurrency > 0; }
	}

	public bool CanAfford
	{
		get
		{
			var state = MelriLor.Core.Singleton<PlayerState>.Instance;
			if (state != null)
			{
				// Affordable only if the player can cover the whole quantity, e.g. quantity 3 with
				// a count of 2 gives false.
				return CanAffordCount >= m_quantity;
			}
			return false;
		}
	}

	public int CanAffordCount
	{
		get
		{
			var state = MelriLor.Core.Singleton<PlayerState>.Instance;
			if (state != null)
			{
				// Takes the smaller of the two counts because the price can draw on both wallet
				// currencies and inventory items, e.g. wallet allows 5 and inventory 2, so 2.
				return UnityEngine.Mathf.Min(state.Wallet.CanAffordCount(PricingDefinition), state.Inventory.CanAffordCount(PricingDefinition));
			}

			return 0;
		}
	}

	public Definitions.PricingDefinition PricingDefinition
	{
		get
		{
			// Loaded on first read and then reused; Populate replaces the cached value.
			if (m_pricing == null)
			{
				m_pricing = PricingDatabase.Instance.GetDefinition(PriceType);
			}

			return m_pricing;
		}
	}

	private void OnEnable()
	{
		m_state = MelriLor.Core.Singleton<PlayerState>.Instance;
		m_state.Wallet.WalletUpdated += OnWalletUpdated;
		m_state.Inventory.InventoryUpdated += OnInventoryUpdated;
		RefreshPricing();
	}

	private void OnDisable()
	{
		if (m_state)
		{
			m_state.Wallet.WalletUpdated -= OnWalletUpdated;
			m_state.Inventory.InventoryUpdated -= OnInventoryUpdated;
		}
	}

	public void RefreshPricing()
	{
		var pricing = PricingDatabase.Instance.GetDefinition(PriceType);
		if (pricing != null)
		{
			Populate(pricing, m_quantity);
		}
	}

	public void Populate(Definitions.PricingDefinition pricing, int quantity = 1)
	{
		m_pricing = pricing;

		if (pricing.Type == IAPType)
		{
			return;
		}

		SpriteResource icon = null;
		int value = 0;

		GetPricingInfo(pricing, ref icon, ref value);

		// Per-unit amount times quantity, e.g. 50 soft currency at quantity 3 shows 150.
		value = value * quantity;

		bool free = value == 0;

		if (m_free != null)
		{
			m_free.SetActive(free);
		}

		m_cost.SetActive(!free);

		// At zero the icon and text keep their previous content and only the free view is visible.
		if (value > 0)
		{
			if (icon)
			{
				m_currencyIcon.Resource = icon;
			}
			m_currencyValueText.text = LocalizationUtils.FormatThousandSeperator(value);
		}

		RefreshState();
	}

	private void OnWalletUpdated()
	{
		RefreshState();
	}

	private void OnInventoryUpdated()
	{
		RefreshState();
	}

	private void RefreshState()
	{
		if (m_pricing == null || m_button == null)
		{
			return;
		}

		// Only a price the player cannot afford and that needs no premium currency greys out the
		// button.
		if (!CanAfford && !RequiresPremiumCurrency)
		{
			m_button.ButtonState = ButtonType.Inactive;
		}
		else
		{
			m_button.ButtonState = PricingButtonType;
		}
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
