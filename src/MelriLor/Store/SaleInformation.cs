using System;
using System.Collections.Generic;

namespace MelriLor.Store
{
	/// <summary>
	/// A sale put on store products until it expires; the highest priority sale wins a product.
	/// </summary>
	public class SaleInformation
	{
		public string Name;
		public int Priority;
		public DateTime Expires;
		public List<string> ProductsIdentifiers = new List<string>();
	}
}
