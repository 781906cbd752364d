/*
 * Sends requests, reports whether it is ready, keeps a settable request timeout, advances pending
 * requests and sets the language Accept header.
 */
using System.Collections.Generic;

using MelriLor.Core;

using DictStrStr  = System.Collections.Generic.Dictionary<string, string>;

namespace MelriLor.FenbeLio
{
	public interface IRequestManager
	{
		bool IsReady{ get; }
		float RequestTimeout{ get; set; }
		
		void SendRequest(Request r);
		void UpdateRequests();		
		void SetLanguageAcceptHeader(string content);
	}
}
