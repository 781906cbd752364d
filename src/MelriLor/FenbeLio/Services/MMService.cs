global using MMService = MelriLor.FenbeLio.Services.MMService;

using MM.Online;

namespace MelriLor.FenbeLio.Services
{
	/// <summary>
	/// Base of the game server's services: each is started with the game server's request manager.
	/// </summary>
	public abstract class MMService
	{
		protected MMRequestManager m_requestManager;
		protected OnlineServiceManager m_serviceManager;

		public virtual void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			this.m_requestManager = requestManager;
			this.m_serviceManager = serviceManager;
		}
	}
}
