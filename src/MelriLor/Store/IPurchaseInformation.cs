/*
 * Price details for a purchasable item: amount, localised text, currency code and discontinued
 * flag.
 */
namespace MelriLor.Store
{
	public interface IPurchaseInformation {

		decimal GetPrice();
		string  GetLocalisedPrice();
		string  GetCurrencyCode();
		bool    GetDiscountinued();
	}
}
