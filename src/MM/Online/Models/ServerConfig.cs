/*
 * Keeps a singleton string-keyed config map. A coroutine replaces the map with the server's
 * response only when the request succeeds; on failure the previous map stays. GetConfig reads one
 * string entry through Helpers, and until a fetch succeeds the map is empty.
 */
namespace MM.Online.Models
{
	using System.Collections;
	using System.Collections.Generic;
	using MM.Online.Requests;
	using MelriLor.Core;
	using MelriLor.FenbeLio;

	public class ServerConfig : Singleton<ServerConfig>
	{
		private Dictionary< string, object > m_config = new Dictionary< string, object >();

		public IEnumerator FetchFromServer()
		{
			GetConfigRequest request = ConfigRequest.GetConfig();

			yield return request;

			if ( request.IsSuccessful )
			{
				m_config = request.Config;
			}
		}

		public string GetConfig( string key )
		{
			string value = null;
			Helpers.TryGetTypedValue( m_config, key, out value );

			return value;
		}
	}
}
