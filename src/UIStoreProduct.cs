/*
 * Binds one store pack to its texts and purchase button and runs its purchase. SetProduct wraps
 * the product and refreshes, and a null product hides the whole object. While a purchase runs the
 * button shows Loading and further clicks are ignored; afterwards the IAP manager checks a
 * successful purchase for the shadow deal and refreshes the store.
 */
using System.Collections;
using MelriLor.Core;
using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One pack of the store: its name, price and the premium currency it gives, and the button that buys it.
/// </summary>
public class UIStoreProduct : MonoBehaviour
{
	[SerializeField]
	protected Text m_nameText;
	[SerializeField]
	protected Text m_priceText;
	[SerializeField]
	protected Text m_amountText;
	[SerializeField]
	protected UberButton m_purchaseButton;

	protected StoreProduct m_storeProduct;
	protected MMStoreProduct m_product;
	private bool m_purchasing;

	public string ProductId { get { return m_product != null ? m_product.ProductId : string.Empty; } }
	public bool HasValidProduct { get { return m_storeProduct != null; } }

	public void SetProduct(StoreProduct storeProduct)
	{
		m_storeProduct = storeProduct;
		m_product = storeProduct != null ? new MMStoreProduct(storeProduct) : null;
		Refresh();
	}

	public virtual void Refresh()
	{
		gameObject.SetActive(HasValidProduct);
		if (!HasValidProduct)
		{
			return;
		}

		m_nameText.text = m_product.ProductName;
		m_priceText.text = m_product.SalePriceInfoAvailable ? m_product.SalePrice : m_product.NormalPrice;
		// "N0" groups thousands with no decimals, so 12500 shows as "12,500" in an English
		// culture.
		m_amountText.text = string.Format("{0:N0}", m_product.PremiumCurrency);
		m_purchaseButton.ButtonState = m_purchasing ? ButtonType.Loading : ButtonType.Normal;
	}

	public void OnPurchaseClicked()
	{
		if (HasValidProduct && !m_purchasing)
		{
			StartCoroutine(PurchaseCoroutine());
		}
	}

	private IEnumerator PurchaseCoroutine()
	{
		m_purchasing = true;
		Refresh();
		// Kept before the wait because SetProduct may replace m_storeProduct while the purchase is
		// pending, and the shadow deal check must use the pack that was bought.
		StoreProduct purchased = m_storeProduct;

		AsyncStoreOperation response = m_product.Purchase();
		yield return response;

		m_purchasing = false;
		if (response.IsSuccessful)
		{
			SceneSingleton<CurrencyIAPManager>.Instance.CheckForShadowDealPurchase(purchased);
		}
		SceneSingleton<CurrencyIAPManager>.Instance.RefreshUI();
	}
}
