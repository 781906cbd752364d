/*
 * Subscription offer window. On enable it fills the daily rewards, the black market chance and the
 * price from player state and the store catalogue, and labels the button by delivery state.
 * Accepting starts a purchase coroutine, and a flag blocks repeat requests. On success the offer
 * is tracked, the flow goes Back and the rewards state opens. The hamburger menu is hidden while
 * the window has focus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Store;

public class SubscriptionUpsellWindow : WindowScene {
	private const string m_cproductId = "subscription_00";
	[SerializeField]
	private Text m_monsterSummonRewardAmount;
	[SerializeField]
	private Text m_rawArcReward;
	[SerializeField]
	private Text m_blackMarketChance;
    [SerializeField, Header("Buttons")]
    private Text m_subscriptionPriceText;
    [SerializeField]
    private GameObject m_disclaimerNode;
    [SerializeField]
    private GameObject m_footerDisclaimer;
    [SerializeField]
    private Text m_subButtonLabel;
    [SerializeField]
    private UberButton m_purchaseButton;

	private MMStoreProduct m_product;
	private bool m_purchasingOffer = false;

    void OnEnable()
    {
        Populate();
    }

    void Populate()
	{
        var subscription = PlayerState.Instance.Subscription;
        m_monsterSummonRewardAmount.text = string.Format("{0}", subscription.Config.DailyMonsterSummons);
		// N0 formats with group separators and no decimals, e.g. 12500 becomes 12,500 under an
		// English culture.
		m_rawArcReward.text = string.Format("{0:N0}", subscription.Config.DailyAllianceCurrency);
		// The chance is a fraction turned into a whole percent, e.g. 0.25 gives 25.
		m_blackMarketChance.UpdateParameters(Mathf.RoundToInt(subscription.Config.BlackMarketTriggerChance * 100));

		var products = StoreManager.Instance.Catalogue.Products;
		StoreProduct storeProduct = products.Find(x => x.Name == m_cproductId);
		// Without a catalogue entry the method returns early and m_product stays null. The price
		// and button label are then left unset, and accepting only logs an error.
		if(storeProduct == null)
		{
			Debug.LogError(string.Format("Product is invalid or not found for {0}", m_cproductId));
			return;
		}

		m_product = new MMStoreProduct(storeProduct);

		// The sale price is used whenever the product reports one.
		string price = m_product.SalePriceInfoAvailable ? m_product.SalePrice : m_product.NormalPrice;

        var per = Localization.Instance.Translate("SUB_MONTHLY");
        m_subscriptionPriceText.text = string.Format("{0}/{1}", price, per);

        // Delivery states other than Purchase and Renew leave the button label as it was.
        if (subscription.DeliveryState == PlayerStateSubscription.State.Purchase)
        {
            m_subButtonLabel.SetText("SUB_SUBSCRIBE");
        }
        else if (subscription.DeliveryState == PlayerStateSubscription.State.Renew)
        {
            m_subButtonLabel.SetText("SUB_RENEW");
        }

        m_disclaimerNode.SetActive(false);
        m_footerDisclaimer.SetActive(false);
    }

    public void OnPrivacyPolicyClicked()
    {
    }

    public void OnTermsOfUseClicked()
    {
    }

    void OnDisable()
    {
        // Clearing the flag on disable lets a later visit start a purchase again.
        m_purchasingOffer = false;
    }

    public override void OnFocusGained()
    {
        base.OnFocusGained();
        FramePlayerState.Instance.EnableHamburger(false);
    }

    public override void OnFocusLost()
    {
        base.OnFocusLost();
        FramePlayerState.Instance.EnableHamburger(true);
    }

    public void OnOfferAccepted()
	{
		if (m_purchasingOffer == true)
			return;

		m_purchasingOffer = true;

		if (m_product != null)
		{
			StartCoroutine(PurchaseCoroutine());
		}
		else
		{
			Debug.LogError("Can't purchase this subscription, no product information available.");
		}
	}

	public void OnOfferCancel()
	{
		CloseScreen();
	}

	IEnumerator PurchaseCoroutine()
	{
		// The button's state is saved here and restored once the store answers, whatever the
		// outcome.
		var oldState = m_purchaseButton.ButtonState;
		m_purchaseButton.ButtonState = ButtonType.Loading;
		AsyncStoreOperation response = m_product.Purchase();

		yield return response;

		m_purchaseButton.ButtonState = oldState;

		if (response.IsSuccessful == true)
		{
			Tracking.OfferAccepted(m_product.ProductName);
			CloseScreen();
			WindowFlow.Trigger("SubscriptionRewards");
		}

		m_purchasingOffer = false;
	}

	void CloseScreen()
	{
		WindowFlow.Trigger("Back");
	}
}
