/*
 * Fetches the list of downloadable payloads for the running platform and build, and turns each
 * JSON entry into a PayloadDefinition. GetPayloads needs no session and refills the shared
 * case-insensitive cache that AllPayloads and HasData expose. GetNamedPayloads needs a logged-in
 * user and returns its results in a fresh dictionary, leaving that cache untouched. Both complete
 * the returned operation even when the request fails. Start must run first, since it looks up the
 * user service that GetNamedPayloads reads.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using MelriLor.Core;

using FenbeLio = MelriLor.FenbeLio;

namespace MM.Online
{
	public class PayloadService : MMService
	{
		[Serializable]
		public class PayloadDefinition
		{
			public string Name;
			public string Hash;
			public string URL;
			public uint CRC;

			/// <summary>
			/// Parsed anew from Hash on every read; nothing is cached.
			/// </summary>
			public Hash128 ParsedHash
			{
				get { return Hash128.Parse(Hash); }
			}

			// Helpers
			public static PayloadDefinition CreateFromDataTree(IDictionary<string, object> dataTree)
			{
				string name;
				string hash;
				string url;
				long crc;
				// All four keys must be present with the right types, otherwise null is returned
				// and callers skip the entry. crc is read as a long, and in the default unchecked
				// context the cast keeps its low 32 bits, so 4294967295 becomes uint.MaxValue.
				if (FenbeLio.Helpers.TryGetTypedValue<string>(dataTree, "name", out name) &&
					FenbeLio.Helpers.TryGetTypedValue<string>(dataTree, "hash", out hash) &&
					FenbeLio.Helpers.TryGetTypedValue<string>(dataTree, "url", out url) &&
					FenbeLio.Helpers.TryGetTypedValue<long>(dataTree, "crc", out crc))
				{
					return new PayloadDefinition
					{
						Name = name,
						Hash = hash,
						URL = url,
						CRC = (uint) crc,
					};
				}

				return null;
			}
		}

		public class PayloadGetResponse
		{
			public Dictionary<string, PayloadDefinition> Payloads;
		}


		////////////////////////////////////////
		////////////////////////////////////////		

		private static readonly Dictionary<RuntimePlatform, string> c_platformPaths = new Dictionary<RuntimePlatform, string>()
		{
			{ RuntimePlatform.Android, "android" },
			{ RuntimePlatform.IPhonePlayer, "ios" },
		};


		/// <summary>
		/// Keyed by Name with case ignored, so "Intro" and "intro" address the same entry.
		/// GetPayloads clears and refills it after each successful parse.
		/// </summary>
		private Dictionary<string, PayloadDefinition> m_currentPayloads = new Dictionary<string, PayloadDefinition>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Set after the first successful payload list parse and never reset here.
		/// </summary>
		private bool m_hasData;
		private FenbeLio.Services.UserService m_userService;


		public Dictionary<string, PayloadDefinition> AllPayloads { get { return m_currentPayloads; } }
		public bool HasData									{ get { return m_hasData; } }
		
		public string CurrentPlatformForPayloads
		{
			get
			{
				string platformFolder;
				// Only Android and iPhone players are mapped; in the editor or on any other
				// platform the path segment is "undefined".
				if (!c_platformPaths.TryGetValue(Application.platform, out platformFolder))
				{
					platformFolder = "undefined";
				}

				return platformFolder;
			}
		}


		////////////////////////////////////////
		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			m_userService = FenbeLio.CoreObjectManager.ServiceManager.GetService<FenbeLio.Services.UserService>();
			base.Start(requestManager, serviceManager);
		}

		public AsyncMMOperation<PayloadGetResponse> GetPayloads()
		{
			// A null or empty build version falls back to "1", so on Android with no version the
			// path is /mm/payload/list/android/1.
			var buildVersion = String.IsNullOrEmpty(ProjectConfig.Instance.BuildVersion) ? "1" : ProjectConfig.Instance.BuildVersion;

			Request request = new Request(String.Format("/mm/payload/list/{0}/{1}", CurrentPlatformForPayloads, buildVersion), null, Request.Type.GET);
			AsyncMMOperation<PayloadGetResponse> op = new AsyncMMOperation<PayloadGetResponse>(request);
			request.SetCompleteCallback((r) => { OnGetPayloads(r, op); });
			request.RequiresSession = false;

			m_requestManager.Get(request);
			return op;
		}

		public AsyncMMOperation<PayloadGetResponse> GetNamedPayloads(string name)
		{
			var buildVersion = String.IsNullOrEmpty(ProjectConfig.Instance.BuildVersion) ? "1" : ProjectConfig.Instance.BuildVersion;

			// Unlike GetPayloads, this request carries the current user and requires a session,
			// and the name becomes a third path segment.
			Request request = new Request(String.Format("/mm/payload/list/{0}/{1}/{2}", CurrentPlatformForPayloads, buildVersion, name), m_userService.CurrentUser, Request.Type.GET);
			AsyncMMOperation<PayloadGetResponse> op = new AsyncMMOperation<PayloadGetResponse>(request);
			request.SetCompleteCallback((r) => { OnGetAdditionalPayloads(r, op); });
			request.RequiresSession = true;

			m_requestManager.Get(request);
			return op;
		}


		private void OnGetPayloads(Request r, AsyncMMOperation<PayloadGetResponse> op)
		{
			IList<object> payloadsList;
			if (r.IsSuccessful &&
				FenbeLio.Helpers.TryGetTypedValue<IList<object>>(r.ResponseData, "payloads", out payloadsList))
			{
				// The cache is cleared only after a successful fetch, so a failed request leaves
				// the previous list in place.
				m_currentPayloads.Clear();
				for (int i = 0; i < payloadsList.Count; i++)
				{
					IDictionary<string, object> payloadDataTree = payloadsList[i] as IDictionary<string, object>;
					if (payloadDataTree != null)
					{
						var payloadDef = PayloadDefinition.CreateFromDataTree(payloadDataTree);
						if (payloadDef != null)
						{
							// Add throws if two entries share a Name, case ignored.
							m_currentPayloads.Add(payloadDef.Name, payloadDef);
						}
					}
				}

				m_hasData = true;
			}

			// The response hands out the cache dictionary itself, so a later GetPayloads clears
			// and refills what earlier callers hold. After a failed request it carries the old
			// contents.
			var response = new PayloadGetResponse()
			{
				Payloads = m_currentPayloads
			};

			op.Complete(response);
		}

		private void OnGetAdditionalPayloads(Request r, AsyncMMOperation<PayloadGetResponse> op)
		{
			IList<object> payloadsList;
			// Uses the default case-sensitive comparer and is never merged into m_currentPayloads.
			// After a failed request the response holds an empty dictionary.
			Dictionary<string, PayloadDefinition> additionsPayloads = new Dictionary<string, PayloadDefinition>();

			if (r.IsSuccessful &&
				FenbeLio.Helpers.TryGetTypedValue<IList<object>>(r.ResponseData, "payloads", out payloadsList))
			{
				for (int i = 0; i < payloadsList.Count; i++)
				{
					IDictionary<string, object> payloadDataTree = payloadsList[i] as IDictionary<string, object>;
					if (payloadDataTree != null)
					{
						var payloadDef = PayloadDefinition.CreateFromDataTree(payloadDataTree);
						if (payloadDef != null)
						{
							additionsPayloads.Add(payloadDef.Name, payloadDef);
						}
					}
				}
			}

			var response = new PayloadGetResponse()
			{
				Payloads = additionsPayloads
			};

			op.Complete(response);
		}
	}
}
