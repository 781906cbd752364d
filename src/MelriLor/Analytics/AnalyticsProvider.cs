/*
 * Defines the contract that each analytics backend implements as a ScriptableObject: pausing and
 * resuming a session, sending events and reporting purchases. Flush is the only member with a
 * body, an empty one that backends may override.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
namespace MelriLor.Analytics
{
	public abstract class AnalyticsProvider : ScriptableObject
	{
		public abstract void ResumeSession();
		public abstract void PauseSession();
		public abstract void Send(AnalyticEvent analyticEvent);
		public virtual void Flush()
		{

		}
		public abstract void MonetisationEvent (string type, 
												float price, 
												string currency_code, 
												string formatted_price,
			                                    int quantity,
			                                    Dictionary<string,object> transactionData );
	}
}
