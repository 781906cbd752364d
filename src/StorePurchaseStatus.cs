/// <summary>
/// Six purchase status values; RequestingPurchase is zero, hence the default.
/// </summary>
public enum StorePurchaseStatus
{
	RequestingPurchase,
	PurchaseSuccess,
	PurchaseFailed,
	VerifyingPurchase,
	VerifySuccess,
	VerifyFail
}
