namespace MelriLor.Store
{
	/// <summary>
	/// A paid purchase of a product, kept by the platform store until it is finished; the receipt is what the
	/// game server checks before it grants the product.
	/// </summary>
	public class Transaction
	{
		public string TransactionId;
		public string Receipt;
		public StoreProduct Product;

		public string ProductIdentifier
		{
			get { return Product != null ? Product.Identifier : null; }
		}
	}
}
