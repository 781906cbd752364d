/*
 * Fans analytics calls out to a list of AnalyticsProvider objects reached through the Instance
 * singleton. Focus changes pause or resume every provider's session. Static helpers build
 * AnalyticEvent objects with named fields, and callers pass them to Send, which forwards each one
 * to every provider in list order. Purchase reporting tells each provider about the sale at once
 * and returns an event that the caller still has to send.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Analytics;
namespace MelriLor.Analytics
{
	public class Analytics : Singleton<MelriLor.Analytics.Analytics>
	{

		/// <summary>
		/// Every broadcast below walks this list in order, so when it is empty each of them does
		/// nothing.
		/// </summary>
		public List<AnalyticsProvider> Providers = new List<AnalyticsProvider>();

		private void Awake()
		{
			
		}
		
		void Start()
		{
			
		}

		/// <summary>
		/// Gaining focus resumes each provider's session and losing focus pauses it.
		/// </summary>
		void OnApplicationFocus(bool focus)
		{
			if(focus)
			{
				ResumeSession();
			}
			else
			{
				PauseSession();
			}
		}

		public static void ResumeSession()
		{
			// Unlike Send, there is no try/catch here, so a provider that throws stops the ones
			// after it from being resumed.
			foreach( var provider in  Instance.Providers)
			{
				provider.ResumeSession();
			}
		}

		public static void PauseSession()
		{
			foreach( var provider in  Instance.Providers)
			{
				provider.PauseSession();
			}
		}

		public void Flush()
		{
			foreach( var provider in  Instance.Providers)
			{
				provider.Flush();
			}
		}

		public static AnalyticEvent UserInfoEvent()
		{
			// Each Add returns the event so the calls chain; the event is returned unsent.
			return Event("User Info")
					.Add("Platform", Core.Parameters.OS)
					.Add("OS", Core.Parameters.OsVersion)
					.Add("Version", Core.Parameters.AppVersion)
					.Add("VersionCode", Core.Parameters.AppVersionCode)
					.Add("Language", Core.Parameters.Language)
					.Add("Locale", Core.Parameters.Locale)
					.Add("Device", Core.Parameters.DeviceName)
					.Add("DeviceType", Core.Parameters.DeviceType)
					.Add("Carrier", Core.Parameters.Carrier)
					.Add("UDID", Core.Parameters.UDID)
					;
		}

		public static AnalyticEvent ProductPurchasedEvent(string product_id,
		                                                  string category, 
		                                                  float price, 
		                                                  string localised_price, 
		                                                  string currency_code, 
		                                                  bool verified, 
		                                                  string receipt,
		                                                  Dictionary<string, object> transactionData = null)
		{
			AnalyticEvent evt =  null;
			// A null or empty product_id skips both the provider calls and the event, so the
			// method returns null.
			if(!string.IsNullOrEmpty(product_id))
			{
				foreach( var provider in  Instance.Providers)
				{
					// Quantity is always 1 and localised_price is passed as formatted_price; a
					// provider that throws is ignored so the rest still get the purchase.
					try
					{
						provider.MonetisationEvent(
							product_id, 
							price, 
							currency_code, 
							localised_price, 1, 
							transactionData);
					}
					catch
					{
					}
				}
				
				// This event is built only after all providers were told, and it is recorded only
				// once the caller passes it to Send.
				evt = Event("Real Purchase Success")
						.Add("Type", product_id)
						.Add("Category", category)
						.Add("Amount", 1)
						.Add("Price", price)
						.Add("CurrencyCode", currency_code)
						.Add("LocalisedPrice",localised_price)
						.Add("Receipt",receipt)
						.Add("Verified Status","Unknown")
						;
			}
			return evt;
		}
		
		public static AnalyticEvent Event(string name)
		{
			return new AnalyticEvent(name);
		}

		public static void Send(AnalyticEvent analyticEvent)
		{
			foreach( var provider in Instance.Providers)
			{
				// Errors from one provider are swallowed so every later provider still gets the
				// event.
				try
				{
					provider.Send(analyticEvent);
				}
				catch
				{
				}
			}
		}
	}
}
