namespace MelriLor.Store
{
	/// <summary>
	/// interface to the product catalogue downloader. This class does not have state cannot guarantee
	/// the product catalogue data is complete
	/// </summary>
	public interface IProductCatalogueDownloader {
		/// <summary>
		/// Returns an enumerator so a Unity coroutine can run it across frames.
		/// </summary>
		System.Collections.IEnumerator Download();
	}
}
