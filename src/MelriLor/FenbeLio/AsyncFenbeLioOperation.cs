using System.Collections;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
	/// <summary>
	/// The result of a service call: yield Wait() until Complete has handed over the data.
	/// </summary>
	public class AsyncFenbeLioOperation<T>
	{
		public AsyncFenbeLioOperation(Request request)
		{
			this.Request = request;
		}

		public Request Request { get; protected set; }
		public T Data { get; private set; }
		public bool IsComplete { get; private set; }

		public virtual bool IsSuccessful
		{
			get { return this.IsComplete && this.Request.IsSuccessful; }
		}

		public void Complete(T data)
		{
			this.Data = data;
			this.IsComplete = true;
		}

		public IEnumerator Wait()
		{
			while (!this.IsComplete)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// An operation made of several requests in turn; it succeeds only if each of them did.
	/// </summary>
	public class MultiPartAsyncFenbeLioOperation<T> : AsyncFenbeLioOperation<T>
	{
		private List<Request> m_requests = new List<Request>();

		public MultiPartAsyncFenbeLioOperation(Request request) : base(request)
		{
			this.m_requests.Add(request);
		}

		public void AddRequest(Request request)
		{
			this.m_requests.Add(request);
			this.Request = request;
		}

		public override bool IsSuccessful
		{
			get { return this.IsComplete && this.m_requests.TrueForAll(r => r.IsSuccessful); }
		}
	}
}
