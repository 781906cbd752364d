namespace MM.Online
{
	using MelriLor.Core;
	using MelriLor.FenbeLio;

	/// <summary>
	/// Service to hangle purchases.
	/// </summary>
	public class WalletService : MMService
	{
		private PlayerService m_playerService;

		/// <summary>
		/// Constructor
		/// </summary>
		public WalletService() : base()
		{}

		/// <summary>
		/// Starts teh service.
		/// </summary>
		/// <param name="requestManager">The actual request manager for http requests.</param>
		/// <param name="serviceManager">The service manager keeps track over all mmservices.</param>
		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			// Unlike the other services, this uses the manager passed in rather than the global
			// instance.
			m_playerService = serviceManager.GetService<PlayerService>();
		}
    }
}
