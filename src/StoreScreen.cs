using System;
using MelriLor.Core;

/// <summary>
/// The store: fills the shadow deal and the currency packs when shown, and tells listeners when it closes.
/// </summary>
public class StoreScreen : Window, IShowable<StoreScreenContext>
{
	public static event Action StoreScreenClosed = delegate { };

	public static bool IsOpen { get; private set; }

	public void Show(StoreScreenContext context)
	{
		IsOpen = true;
		CurrencyIAPManager manager = SceneSingleton<CurrencyIAPManager>.Instance;
		manager.LoadShadowDealProduct();
		manager.LoadBasicCurrencyProducts();
		manager.PrioritiseShadowDeal(TrackingPreviousScreen.PreviousAction == TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
		manager.RefreshUI();
	}

	public override void Hide()
	{
		base.Hide();
		if (IsOpen)
		{
			IsOpen = false;
			StoreScreenClosed();
		}
	}

	public void OnClose()
	{
		WindowFlow.Trigger("Back");
	}
}
