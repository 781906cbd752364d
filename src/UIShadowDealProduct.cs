using MelriLor.Store;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shadow deal's pack: shown at its sale price beside the normal one while the deal is on.
/// </summary>
public class UIShadowDealProduct : UIStoreProduct
{
	[SerializeField]
	private Text m_normalPriceText;
	[SerializeField]
	private GameObject m_priorityHighlight;

	private bool m_onSale;

	public bool ProductAvailable { get { return HasValidProduct && m_onSale && m_product.OnSale; } }

	public bool PrioritiseButton
	{
		get { return m_priorityHighlight != null && m_priorityHighlight.activeSelf; }
		set
		{
			if (m_priorityHighlight != null)
			{
				m_priorityHighlight.SetActive(value);
			}
		}
	}

	public void SetProduct(StoreProduct storeProduct, bool onSale)
	{
		m_onSale = onSale;
		SetProduct(storeProduct);
	}

	public override void Refresh()
	{
		base.Refresh();
		if (HasValidProduct)
		{
			m_normalPriceText.text = m_product.NormalPrice;
			m_normalPriceText.gameObject.SetActive(ProductAvailable);
		}
	}

	public void Reset()
	{
		m_onSale = false;
		SetProduct(null);
	}
}
