/*
 * Fills the first-time offer window when it is shown. It puts the current user's name into the
 * upsell text, finds the store product by name, and shows its price and three reward amounts. "Not
 * now" reports a decline and returns to Map. Accepting starts a purchase, and only on success
 * marks the offer accepted and returns to Map.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;
using MelriLor.Store;
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio;

public class UIFirstTimeOfferPopulator : Window, IShowable
{
	[SerializeField]
	private LocalizeText[] m_CurrencyText;
	[SerializeField]
	private Text m_ActualPriceText;
	[SerializeField]
	private LocalizeText m_UpsellText;


	//transient
	private MMStoreProduct m_product;

	public void Show()
	{
		Populate();
	}

	private void Populate()
	{

		// Stays empty when there is no user service or no current user.
		string playerName = "";
		UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
		if (userService != null && userService.CurrentUser != null)
		{
			playerName = userService.CurrentUser.Name;
		}

		if(m_UpsellText != null)
		{
			m_UpsellText.Parameters = new object[]  {	playerName		};
			m_UpsellText.OnLocalize();
		}
		
		SetupProduct();

	}

	private void SetupProduct()
	{
		StoreProduct prod = null;
		if (TryGetProductByName("first_time_offer", out prod))
		{
			m_product = new MMStoreProduct(prod);
			// The sale price is used when sale info exists, otherwise the normal price.
			m_ActualPriceText.text = m_product.SalePriceInfoAvailable ? m_product.SalePrice : m_product.NormalPrice;

			// Entries 0, 1 and 2 receive the premium currency, alliance currency and potion XP
			// amounts in that order; only entry 0 is null-checked.
			if (m_CurrencyText[0] != null)
			{
				m_CurrencyText[0].Parameters = new object[] { m_product.Reward.PremiumCurrency };
				m_CurrencyText[0].OnLocalize();

				m_CurrencyText[1].Parameters = new object[] { m_product.Reward.AllianceCurrency };
				m_CurrencyText[1].OnLocalize();

				m_CurrencyText[2].Parameters = new object[] { m_product.Reward.PotionsXP };
				m_CurrencyText[2].OnLocalize();
			}
		};
	}

	public void OnNotNowClicked() {
		Singleton<FirstTimeOffer>.Instance.OnOfferDeclined();
		WindowFlow.Trigger("Map");
	}

	private bool TryGetProductByName(string name, out StoreProduct product)
	{
		product = null;

		var products = Singleton<StoreManager>.Instance.Catalogue.Products;
		// Find returns the first product whose name matches exactly, or null.
		product = products.Find(x => x.Name == name);

		return product != null;
	}

	public void OnOfferAccepted()
	{
		StartCoroutine(OnOfferAcceptedCoroutine());
	}

	private IEnumerator OnOfferAcceptedCoroutine()
	{
		// Uses the m_product set in SetupProduct, so the window must have been shown with the
		// product found.
		AsyncStoreOperation response = m_product.Purchase(false);

		yield return response;

		// A failed purchase leaves the window open and the offer state unchanged.
		if (response.IsSuccessful)
		{
			Singleton<FirstTimeOffer>.Instance.OnOfferAccepted();

			WindowFlow.Trigger("Map");
		}
	}
}
