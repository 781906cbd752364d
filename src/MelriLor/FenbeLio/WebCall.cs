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
				this.Error = e.Message;
			}
		}

		/// <summary>
		/// JSON text to the plain tree the parsers read: dictionaries, List&lt;object&gt;, long or double, string, bool, null.
		/// </summary>
		public static object ParseJson(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}

			try
			{
				using (JsonDocument document = JsonDocument.Parse(text))
				{
					return ToTree(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string ToJson(object tree)
		{
			return JsonSerializer.Serialize(tree);
		}

		private static object ToTree(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dict[property.Name] = ToTree(property.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToTree(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
