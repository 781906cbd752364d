/*
 * Sends one HTTP request through a shared HttpClient as soon as it is constructed and records the
 * status, body or exception message for callers that poll IsDone; it also wraps the JSON parser
 * and writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MelriLor.FenbeLio
{
	/// <summary>
	/// One HTTP exchange run in the background; the request managers poll IsDone from their update.
	/// </summary>
	internal class WebCall
	{
		/// <summary>
		/// No client timeout, so a call ends only when the server answers, the connection fails or
		/// Abort cancels it.
		/// </summary>
		private static readonly HttpClient s_client = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		private readonly Stopwatch m_clock = Stopwatch.StartNew();
		private Task m_task;

		public WebCall(HttpMethod method, string url, string body, IDictionary<string, string> headers)
		{
			HttpRequestMessage message = new HttpRequestMessage(method, url);
			foreach (KeyValuePair<string, string> header in headers)
			{
				message.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}

			if (body != null)
			{
				// A null body sends the request without content.
				message.Content = new StringContent(body, Encoding.UTF8, "application/json");
			}

			this.m_task = this.Send(message);
		}

		public bool IsDone { get { return this.m_task.IsCompleted; } }
		public int StatusCode { get; private set; }
		public string Text { get; private set; }
		public string Error { get; private set; }
		public float SecondsRunning { get { return (float)this.m_clock.Elapsed.TotalSeconds; } }

		public void Abort()
		{
			this.m_cancel.Cancel();
		}

		private async Task Send(HttpRequestMessage message)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.SendAsync(message, this.m_cancel.Token))
				{
					this.StatusCode = (int)response.StatusCode;
					this.Text = await response.Content.ReadAsStringAsync();
				}
			}
			catch (Exception e)
			{
				// Any failure, cancellation by Abort included, lands here; StatusCode stays 0 and
				// Text null. An HTTP error status is not an exception, so a 404 sets StatusCode
				// and Text and leaves Error null.
				this.Error = e.Message;
			}
		}

		/// <summary>
		/// JSON text to the plain tree the parsers read: dictionaries, List&lt;object&gt;, long or double, string, bool, null.
		/// </summary>
		public static object ParseJson(string text)
		{
			// Null or empty text gives null without calling the parser.
			return string.IsNullOrEmpty(text) ? null : MiniJSON.Json.Deserialize(text);
		}

		public static string ToJson(object tree)
		{
			return MiniJSON.Json.Serialize(tree);
		}
	}
}
