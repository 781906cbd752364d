/*
 * Loads named config resources from the backend and serves string values from them. Start sends
 * the first fetch. Each successful reply adds or replaces resources by name, while resources
 * missing from the reply stay. Until a fetch has succeeded, GetResource gives empty resources that
 * answer every key with the caller's default.
 */
using System.Collections.Generic;

namespace MelriLor.FenbeLio.Services
{
	/// <summary>
	/// A named set of string values from the remote config.
	/// </summary>
	public class RemoteConfigResource
	{
		private IDictionary<string, object> m_values;

		public RemoteConfigResource(string name, IDictionary<string, object> values)
		{
			this.Name = name;
			this.m_values = values ?? new Dictionary<string, object>();
		}

		public string Name { get; private set; }

		public string GetResourceValue(string key, string defaultValue)
		{
			object value;
			if (this.m_values.TryGetValue(key, out value) && value != null)
			{
				// Any non-null value is turned into text with invariant culture, so the number 0.5
				// reads as "0.5". A null entry gives the default.
				return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			}

			return defaultValue;
		}
	}

	/// <summary>
	/// Fetches the remote config once at start; until the reply has arrived every resource is empty.
	/// </summary>
	public class RemoteConfigService : OnlineService
	{
		private Dictionary<string, RemoteConfigResource> m_resources = new Dictionary<string, RemoteConfigResource>();

		protected override string ServiceURLName { get { return "config"; } }
		protected override string ServiceVersionString { get { return "v1"; } }

		public bool ConfigLoadedFromServer { get; private set; }

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			this.Refresh();
		}

		public AsyncFenbeLioOperation<bool> Refresh()
		{
			// Sent with no user, so no session header goes with it.
			Request request = new Request(this.GetServiceURL("get"), null);
			AsyncFenbeLioOperation<bool> op = new AsyncFenbeLioOperation<bool>(request);
			request.SetArgument("platform", Constants.FenbeLioPlatform);
			request.SetCompleteCallback((r) =>
			{
				IDictionary<string, object> resources;
				if (r.IsSuccessful && r.ResponseData.TryGetTypedValue("resources", out resources))
				{
					foreach (KeyValuePair<string, object> pair in resources)
					{
						// A resource whose value is not an object becomes an empty resource.
						this.m_resources[pair.Key] = new RemoteConfigResource(pair.Key, pair.Value as IDictionary<string, object>);
					}

					this.ConfigLoadedFromServer = true;
				}
				else if (!this.ConfigLoadedFromServer)
				{
					// Until the first success, each failure sends a new fetch straight away, with
					// no limit. After a success, a failed refresh keeps the values already loaded.
					this.Refresh();
				}

				// Completes with true once any fetch has succeeded, even when this one failed.
				op.Complete(this.ConfigLoadedFromServer);
			});
			this.m_requestManager.SendRequest(request);
			return op;
		}

		public RemoteConfigResource GetResource(string name)
		{
			RemoteConfigResource resource;
			if (!this.m_resources.TryGetValue(name, out resource))
			{
				// An unknown name gives a new empty resource that is not stored, so it will not
				// pick up values loaded later.
				resource = new RemoteConfigResource(name, null);
			}

			return resource;
		}
	}
}
