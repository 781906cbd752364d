using UnityEngine;

namespace MelriLor.FenbeLio
{
	public static class CoreObjectManager
	{
		/// <summary>
		/// The backend's service manager; FenbeLioManager sets itself here when it wakes.
		/// </summary>
		public static IOnlineServiceManager ServiceManager { get; set; }

		public static T SpawnPrefab<T>(T prefab) where T : Object
		{
			return Object.Instantiate(prefab);
		}
	}
}
