using UnityEngine;
using MelriLor;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Core;

public class Support
{
	public static void LaunchCustomerSupport()
	{
		// The FenbeLio id is added with a leading "&", so this URL must already contain a query
		// string.
		string url = Links.CustomerSupport();
		
		// Append FenbeLioID for CS cross-data analyze.
		UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
		if (userService != null)
		{
			// The id is URL-escaped so that it cannot break the query string.
			string fenbelioParams = string.Format("&currentid={0}", WWW.EscapeURL(userService.CurrentUser.FenbeLioID.ToString()));
			url += fenbelioParams;
		}

		Application.OpenURL(url);
	}
}
