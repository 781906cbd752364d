/*
 * Confirmation panel for buying an alliance raid shield, opened and closed through the hub's
 * ShieldConfirmation animator bool. Enabling it loads the shield pricing definition and fills the
 * header and a bulleted description. Buy sends the player to the store when a premium price can't
 * be afforded. Otherwise it runs a coroutine that shows a loading button, waits for BuyRaidShield,
 * restores the button, closes the panel and notifies the hub.
 */
using MelriLor.Core;
using MelriLor.UI;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class AllianceShieldConfirmation : MonoBehaviour
{
    [SerializeField]
    private Animator m_hubScreenAnimator;
    [SerializeField]
    private AllianceHUBScreen m_hubScreen;

    [SerializeField]
    private Text m_bodyDescription;
    [SerializeField]
    private Text m_priceHeader;
    [SerializeField]
    private UberButton m_shieldBuyButton;
    [SerializeField]
    private ButtonPricingPopulator m_shieldButtonPricing;


    private Definitions.PricingDefinition m_shieldPrice;

    private void OnEnable()
    {
        m_shieldPrice = PricingDatabase.Instance.GetDefinition("alliance_shield_purchase");

        Populate();
    }

    private void Populate()
    {
        // The header shows the player's premium currency balance in N0 format.
        m_priceHeader.text = string.Format("x {0}", Singleton<PlayerState>.Instance.Wallet.PremiumCurrency.ToString("N0"));


        var descriptions = new System.Collections.Generic.List<string>();

        // SHIELD_DESC_1 takes the shield length in hours as its parameter.
        descriptions.Add(Singleton<Localization>.Instance.TranslateWithParameter("SHIELD_DESC_1", Singleton<PlayerState>.Instance.Alliance.RaidShield.ShieldLengthHour));
        descriptions.Add(Singleton<Localization>.Instance.Translate("SHIELD_DESC_2"));
        descriptions.Add(Singleton<Localization>.Instance.Translate("SHIELD_DESC_3"));
        
        StringBuilder builder = new StringBuilder();

        for (int a = 0; a < descriptions.Count; a++)
        {
            // Each line starts with "- " and ends in a newline, so three lines give three bullets
            // and a trailing newline.
            builder.AppendFormat("- {0}\n", descriptions[a]);
        }

        m_bodyDescription.text = builder.ToString();
    }

    public void OnConfirmationCancel()
    {
        m_hubScreenAnimator.SetBool("ShieldConfirmation", false);
    }

    public void OnBuyShieldPressed()
    {

        // Only an unaffordable premium-currency price diverts to the store. Every other case goes
        // straight to the purchase.
        if (m_shieldButtonPricing.RequiresPremiumCurrency && !m_shieldButtonPricing.CanAfford)
        {
            StoreScreenContext storeScreenContext = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
            Singleton<WindowFlow>.Instance.Trigger("Store", storeScreenContext);

            return;
        }
        StartCoroutine(BuyShieldRoutine());
    }

    private IEnumerator BuyShieldRoutine()
    {
        // The previous button state is kept so it can be restored after the Loading state.
        var type = m_shieldBuyButton.ButtonState;
        m_shieldBuyButton.ButtonState = ButtonType.Loading;
        var request = MM.Online.Raid.BuyRaidShield();
        yield return request;

        // This runs after the request whether or not it succeeded, so the panel closes and the hub
        // is notified in both cases.
        m_shieldBuyButton.ButtonState = type;
        m_hubScreenAnimator.SetBool("ShieldConfirmation", false);

        m_hubScreen.OnShieldBuyConfirmation();
    }
}
