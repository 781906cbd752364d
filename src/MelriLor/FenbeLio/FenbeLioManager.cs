/*
 * Unity component that, on Awake, builds the backend's RequestManager from the connection config,
 * starts each online service against it, and then pumps pending requests every frame. Services
 * find one another through GetService, so the order in which they are added matters. The component
 * is also the request manager's error handler. A request completed with an error goes first to the
 * handlers listed under its backend error code, then to those under its HTTP status code.
 * CoreObjectManager.ServiceManager points at the last instance to wake.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio.Services;
using UnityEngine;

namespace MelriLor.FenbeLio
{
	/// <summary>
	/// The backend's front: owns its request manager and services, routes failed requests to the registered error handlers.
	/// </summary>
	public class FenbeLioManager : MonoBehaviour, IOnlineServiceManager, IRequestErrorHandler
	{
		[SerializeField]
		private ConnectionConfig m_connectionConfig;

		[SerializeField]
		private float m_requestTimeout = 40f;

		private RequestManager m_requestManager;
		private List<OnlineService> m_services = new List<OnlineService>();
		private Dictionary<Error, List<HandleRequestError>> m_errorHandlers = new Dictionary<Error, List<HandleRequestError>>();
		private Dictionary<int, List<HandleRequestError>> m_httpErrorHandlers = new Dictionary<int, List<HandleRequestError>>();

		public bool IsReady { get; private set; }

		private void Awake()
		{
			CoreObjectManager.ServiceManager = this;
			if (this.m_connectionConfig == null)
			{
				// Without a config asset an empty one is made, whose ServerURL is null, so the
				// backend URL can then come only from the environment settings.
				this.m_connectionConfig = ScriptableObject.CreateInstance<ConnectionConfig>();
			}

			this.m_requestManager = new RequestManager(this.m_connectionConfig.BackendURL, this);
			// UserService must come first. AddService starts each service at once, and
			// MessagingService and PrivateUserStateService fetch UserService with GetService in
			// their Start, so they would get null if it were added later.
			this.AddService(new UserService());
			this.AddService(new TimeService());
			this.AddService(new RemoteConfigService());
			this.AddService(new MessagingService());
			this.AddService(new PrivateUserStateService());
			this.AddService(new LimitedTimeEventService());
			// IsReady is read only once, here. It is true only when the backend URL resolved to a
			// non-empty string.
			this.IsReady = this.m_requestManager.IsReady;
		}

		private void Update()
		{
			// The inspector timeout is copied on every frame, so a change made at runtime takes
			// effect on the next update.
			this.m_requestManager.RequestTimeout = this.m_requestTimeout;
			this.m_requestManager.UpdateRequests();
		}

		public void SetLanguageAcceptHeader(string content)
		{
			this.m_requestManager.SetLanguageAcceptHeader(content);
		}

		public T GetService<T>() where T : OnlineService
		{
			for (int i = 0; i < this.m_services.Count; ++i)
			{
				// Returns the first service assignable to T, so a subclass can answer a request
				// for its base type.
				T service = this.m_services[i] as T;
				if (service != null)
				{
					return service;
				}
			}

			return null;
		}

		public void AddService<T>(T service) where T : OnlineService
		{
			this.m_services.Add(service);
			service.Start(this.m_requestManager, this);
		}

		/// <summary>
		/// Both tables are consulted, so a handler registered under the error code and another
		/// under the HTTP code both run for the same request. Timeouts and transport errors report
		/// HTTP 0.
		/// </summary>
		public void HandleErrors(Request request)
		{
			List<HandleRequestError> handlers;
			if (this.m_errorHandlers.TryGetValue(request.Status.FenbeLioError, out handlers))
			{
				handlers.ForEach(h => h(request));
			}

			if (this.m_httpErrorHandlers.TryGetValue(request.Status.HttpStatusCode, out handlers))
			{
				handlers.ForEach(h => h(request));
			}
		}

		/// <summary>
		/// Handlers are appended, so the same delegate added twice runs twice.
		/// </summary>
		public void AddErrorHandler(Error errorCode, HandleRequestError handler)
		{
			if (!this.m_errorHandlers.ContainsKey(errorCode))
			{
				this.m_errorHandlers[errorCode] = new List<HandleRequestError>();
			}

			this.m_errorHandlers[errorCode].Add(handler);
		}

		public void AddErrorHandler(int httpStatusCode, HandleRequestError handler)
		{
			if (!this.m_httpErrorHandlers.ContainsKey(httpStatusCode))
			{
				this.m_httpErrorHandlers[httpStatusCode] = new List<HandleRequestError>();
			}

			this.m_httpErrorHandlers[httpStatusCode].Add(handler);
		}

		public void RemoveErrorHandler(Error errorCode, HandleRequestError handler)
		{
			if (this.m_errorHandlers.ContainsKey(errorCode))
			{
				// The list stays in place even when it becomes empty. Removing a handler that was
				// never added does nothing.
				this.m_errorHandlers[errorCode].Remove(handler);
			}
		}

		public void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler)
		{
			if (this.m_httpErrorHandlers.ContainsKey(httpStatusCode))
			{
				this.m_httpErrorHandlers[httpStatusCode].Remove(handler);
			}
		}
	}
}
