using UnityEngine;

namespace MelriLor.Analytics
{
	/// <summary>
	/// Decides which events go on to AppsFlyer and in what form. This base passes every event on as it is.
	/// </summary>
	public class AppsFlyerAppEventHandler : ScriptableObject
	{
		public virtual AnalyticEvent ProcessAppEvent(AnalyticEvent appEvent, out bool shouldSend)
		{
			shouldSend = true;
			return appEvent;
		}
	}
}
