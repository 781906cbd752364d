/*
 * A backend call and its outcome. Callers fill Data through SetArgument and set one completion
 * callback, then the request manager completes the request with a status and a reply. Complete
 * acts only once: it sets status, reply and IsComplete before invoking the callback, so the
 * callback sees the finished request.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
	public class RequestStatus
	{
		public int HttpStatusCode;
		public Error FenbeLioError;
		public string Description;
		/// <summary>
		/// Set when the server has already handled a request with the same identifier.
		/// </summary>
		public bool Duplicate;

		public RequestStatus(int httpStatusCode, Error error, string description)
		{
			this.HttpStatusCode = httpStatusCode;
			this.FenbeLioError = error;
			this.Description = description;
		}

		public override string ToString()
		{
			return string.Format("[RequestStatus: HttpStatusCode={0}, FenbeLioError={1}, Description={2}]", HttpStatusCode, FenbeLioError, Description);
		}
	}

	/// <summary>
	/// A call to a backend service; the request manager fills in Status and ResponseData.
	/// </summary>
	public class Request
	{
		private Action<Request> m_onCompleteCallback;
		private Dictionary<string, object> m_data = new Dictionary<string, object>();

		public Request(string url, User user)
		{
			this.URL = url;
			this.User = user;
		}

		public string URL { get; private set; }
		public User User { get; private set; }
		public RequestStatus Status { get; private set; }
		public bool IsComplete { get; private set; }
		public IDictionary<string, object> ResponseData { get; private set; }
		public Dictionary<string, object> Data { get { return this.m_data; } }

		public bool IsSuccessful
		{
			// A completed request with no status counts as successful. Any error code other than
			// None fails it, timeouts included, and the HTTP code on its own decides nothing.
			get { return this.IsComplete && (this.Status == null || this.Status.FenbeLioError == Error.None); }
		}

		public void SetArgument(string key, object value)
		{
			this.m_data[key] = value;
		}

		public void SetCompleteCallback(Action<Request> onCompleteCallback)
		{
			// Only one callback is kept; setting another replaces the first.
			this.m_onCompleteCallback = onCompleteCallback;
		}

		public void Complete(RequestStatus status, IDictionary<string, object> response)
		{
			// A second Complete is ignored, so the first result stands and the callback runs once.
			if (this.IsComplete)
			{
				return;
			}

			this.Status = status;
			this.ResponseData = response;
			this.IsComplete = true;
			if (this.m_onCompleteCallback != null)
			{
				this.m_onCompleteCallback(this);
			}
		}

		public override string ToString()
		{
			return string.Format("[Request: URL={0}, Status={1}, IsComplete={2}]", URL, Status, IsComplete);
		}
	}
}
