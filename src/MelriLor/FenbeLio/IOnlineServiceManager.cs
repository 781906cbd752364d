/*
 * Registry that adds and looks up online services by their type.
 */
namespace MelriLor.FenbeLio
{
	public interface IOnlineServiceManager
	{
		T GetService<T>() where T : OnlineService;
		void AddService<T>(T service) where T : OnlineService;
	}
}
