/*
 * Base class for backend services. Start stores the request manager and service manager that
 * services use to send requests and find one another.
 */
namespace MelriLor.FenbeLio
{
	/// <summary>
	/// A backend service: its calls go to "{service}/{version}/{path}" on the backend.
	/// </summary>
	public abstract class OnlineService
	{
		protected IRequestManager m_requestManager;
		protected IOnlineServiceManager m_serviceManager;

		protected abstract string ServiceURLName { get; }
		protected abstract string ServiceVersionString { get; }

		public virtual void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			this.m_requestManager = requestManager;
			this.m_serviceManager = serviceManager;
		}

		protected string GetServiceURL(string path)
		{
			// With "messaging", "v1" and "inbox" this gives "messaging/v1/inbox", which the
			// request manager appends to the backend URL.
			return string.Format("{0}/{1}/{2}", this.ServiceURLName, this.ServiceVersionString, path);
		}
	}
}
