using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Store
{
	/// <summary>
	/// Fetches the catalogue file and hands it to the catalogue; a failed fetch leaves the catalogue as it was.
	/// </summary>
	public class ProductCatalogueDownloader : IProductCatalogueDownloader
	{
		private readonly ProductCatalogue m_catalogue;
		private readonly string m_url;

		public ProductCatalogueDownloader(ProductCatalogue catalogue, string url)
		{
			m_catalogue = catalogue;
			m_url = url;
		}

		public IEnumerator Download()
		{
			WWW www = new WWW(m_url);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				m_catalogue.Load(MiniJSON.Json.Deserialize(www.text) as IDictionary<string, object>, ProductCatalogue.CatalogueState.Latest);
			}
		}
	}
}
