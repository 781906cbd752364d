/*
 * Holds the player's currency balances as last reported by the server, plus a visual copy for
 * display that can be frozen. Server updates always refresh the real balances and raise
 * WalletUpdated; the visual balances follow and raise VisualWalletUpdated unless
 * BlockVisualCurrencyUpdate is set, and clearing that flag catches them up in one step.
 */
using MM.Online.Models;
using MelriLor.FenbeLio;
using System;
using System.Linq;
using UnityEngine;
using Definitions;
using MM.Online;

public class PlayerStateWallet
{


	public long SoftCurrency { get; private set; }

	public long SocialCurrency { get; private set; }

	public long PremiumCurrency { get; private set; }

	public long AllianceCurrency { get; private set; }
	
	/// <summary>
	/// Monster summons have no visual counterpart and are never held back by the block.
	/// </summary>
	public long MonsterSummons { get; private set; }

	public long VisualSoftCurrency { get; private set; }
	
	public long VisualSocialCurrency { get; private set; }
	
	public long VisualPremiumCurrency { get; private set; }
	
	public long VisualAllianceCurrency { get; private set; }

	private bool mBlockVisualCurrencyUpdate;
	public bool BlockVisualCurrencyUpdate
	{
		get { return mBlockVisualCurrencyUpdate; }
		set
		{
			// Setting the same value again does nothing, so no extra visual update event fires.
			if (mBlockVisualCurrencyUpdate == value)
			{
				return;
			}
			
			mBlockVisualCurrencyUpdate = value;

			// Unblocking copies all four real balances into the visual ones, so server updates
			// received while blocked show at once.
			if (!value)
			{
				VisualSoftCurrency = SoftCurrency;
				VisualSocialCurrency = SocialCurrency;
				VisualPremiumCurrency = PremiumCurrency;
				VisualAllianceCurrency = AllianceCurrency;
				VisualWalletUpdated();
			}
		}
	}

	/// <summary>
	/// Both callbacks start as empty delegates so they can be invoked with no subscribers.
	/// </summary>
	public System.Action WalletUpdated = () =>
	{};

	public System.Action VisualWalletUpdated = () =>
	{};

	public void OnServerWalletUpdated(ServerWallet wallet)
	{
		//Update with absolute values
		SoftCurrency = wallet.SoftCurrency;
		SocialCurrency = wallet.SocialCurrency;
		PremiumCurrency = wallet.PremiumCurrency;
		AllianceCurrency = wallet.AllianceCurrency;
		MonsterSummons = wallet.MonsterSummons;
		
		WalletUpdated();

		if (mBlockVisualCurrencyUpdate)
		{
			return;
		}

		//And visual wallet is safe to update here (because if external code has
		//blocked it, we have to wait until then)
		VisualSoftCurrency = wallet.SoftCurrency;
		VisualSocialCurrency = wallet.SocialCurrency;
		VisualPremiumCurrency = wallet.PremiumCurrency;
		VisualAllianceCurrency = wallet.AllianceCurrency;

		VisualWalletUpdated();
	}


    public bool CanAfford(PricingDefinition pricing)
    {
        return
            SoftCurrency >= pricing.SoftCurrency
            && SocialCurrency >= pricing.SocialCurrency
            && PremiumCurrency >= pricing.PremiumCurrency
            && AllianceCurrency >= pricing.AllianceCurrency;
    }
	
	
	/// <summary>
	/// Number of whole purchases the balances allow: the smallest balance-to-cost quotient over
	/// currencies with a positive cost, e.g. 1000 soft at 300 gives 3 and 50 premium at 20 gives 2,
	/// so 2. Currencies costing zero are skipped, and a price with no positive cost yields
	/// int.MaxValue.
	/// </summary>
	public int CanAffordCount(PricingDefinition pricing)
	{
		int lowestCount = pricing.SoftCurrency > 0 ? (int)SoftCurrency / pricing.SoftCurrency : int.MaxValue;
		lowestCount = Mathf.Min(lowestCount, pricing.SocialCurrency > 0 ? (int)SocialCurrency / pricing.SocialCurrency : int.MaxValue);
		lowestCount = Mathf.Min(lowestCount, pricing.PremiumCurrency > 0 ? (int)PremiumCurrency / pricing.PremiumCurrency : int.MaxValue);
		lowestCount = Mathf.Min(lowestCount, pricing.AllianceCurrency > 0 ? (int)AllianceCurrency / pricing.AllianceCurrency : int.MaxValue);
		return lowestCount;
	}
}
