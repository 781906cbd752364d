/*
 * Queues backend requests as in-flight web calls and resolves them in UpdateRequests, which the
 * owner must call every frame. Each finished call becomes a RequestStatus passed to
 * Request.Complete. A call running longer than RequestTimeout seconds is aborted and completed as
 * a timeout. Any completion whose error is not None is then also handed to the error handler.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace MelriLor.FenbeLio
{
	/// <summary>
	/// Sends backend requests as JSON POSTs to "{BackendURL}/{request.URL}" and completes them as their replies arrive.
	/// </summary>
	public class RequestManager : IRequestManager
	{
		private struct Pending
		{
			public Request Request;
			public WebCall Call;
		}

		private string m_baseURL;
		private IRequestErrorHandler m_errorHandler;
		private List<Pending> m_pending = new List<Pending>();
		private Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public RequestManager(string baseURL, IRequestErrorHandler errorHandler)
		{
			// Trailing slashes are cut so that joining adds exactly one slash: base "api/" and
			// path "/user/v1/login" give "api/user/v1/login".
			this.m_baseURL = (baseURL ?? string.Empty).TrimEnd('/');
			this.m_errorHandler = errorHandler;
			this.RequestTimeout = 40f;
		}

		public bool IsReady { get { return !string.IsNullOrEmpty(this.m_baseURL); } }

		public float RequestTimeout { get; set; }

		public void SetLanguageAcceptHeader(string content)
		{
			this.m_headers["Accept-Language"] = content;
		}

		public void SendRequest(Request r)
		{
			// Headers are copied for each request, so one user's session header never enters the
			// shared set.
			Dictionary<string, string> headers = new Dictionary<string, string>(this.m_headers);
			if (r.User != null && r.User.SessionToken != null)
			{
				headers["fl-session"] = r.User.SessionToken;
			}

			headers["fl-platform"] = Constants.FenbeLioPlatform;
			string url = this.m_baseURL + "/" + r.URL.TrimStart('/');
			this.m_pending.Add(new Pending() { Request = r, Call = new WebCall(HttpMethod.Post, url, WebCall.ToJson(r.Data), headers) });
		}

		public void UpdateRequests()
		{
			for (int i = 0; i < this.m_pending.Count; ++i)
			{
				Pending pending = this.m_pending[i];
				if (pending.Call.IsDone)
				{
					// RemoveAt(i--) keeps the index on the entry that moved into this slot.
					// Completion callbacks may send new requests; these are appended and checked
					// later in this same loop.
					this.m_pending.RemoveAt(i--);
					this.Finish(pending.Request, pending.Call);
				}
				else if (pending.Call.SecondsRunning > this.RequestTimeout)
				{
					pending.Call.Abort();
					this.m_pending.RemoveAt(i--);
					this.Complete(pending.Request, new RequestStatus(0, Error.FenbeLioTimeOut, "Request timed out"), null);
				}
			}
		}

		private void Finish(Request request, WebCall call)
		{
			IDictionary<string, object> reply = WebCall.ParseJson(call.Text) as IDictionary<string, object>;
			if (call.Error != null)
			{
				// A transport error has no usable status, so HTTP 0 is reported with the call's
				// error text.
				this.Complete(request, new RequestStatus(0, Error.HTTPUnhandled, call.Error), null);
			}
			else if (call.StatusCode >= 400 || reply == null)
			{
				int code;
				string message;
				reply.TryGetTypedValue("code", (int)Error.HTTPUnhandled, out code);
				reply.TryGetTypedValue("message", "HTTP " + call.StatusCode, out message);
				this.Complete(request, new RequestStatus(call.StatusCode, (Error)code, message), reply);
			}
			else
			{
				this.Complete(request, new RequestStatus(call.StatusCode, Error.None, null), reply);
			}
		}

		private void Complete(Request request, RequestStatus status, IDictionary<string, object> reply)
		{
			request.Complete(status, reply);
			// The request's own callback has already run before the error handlers are called.
			if (status.FenbeLioError != Error.None && this.m_errorHandler != null)
			{
				this.m_errorHandler.HandleErrors(request);
			}
		}
	}
}
