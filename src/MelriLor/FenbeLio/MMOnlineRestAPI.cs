/*
 * Declares a delegate and an interface for registering and removing request error callbacks, keyed
 * by error code or HTTP status.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

using DictStrStr  = System.Collections.Generic.Dictionary<string, string>;

namespace MelriLor.FenbeLio
{
	public delegate void HandleRequestError(Request r);

	public interface IRequestErrorHandler
	{
		void HandleErrors(Request request);
		/// <summary>
		/// Inside this namespace, Error means MelriLor.FenbeLio.Error, and the int overloads take
		/// raw HTTP status codes.
		/// </summary>
		void AddErrorHandler(Error errorCode, HandleRequestError handler);
		void AddErrorHandler(int httpStatusCode, HandleRequestError handler);
		void RemoveErrorHandler(Error errorCode, HandleRequestError handler);
		void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler);
	}
}
