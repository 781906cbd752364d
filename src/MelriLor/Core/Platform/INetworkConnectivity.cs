/*
 * Starts monitoring with a receiver name, stops it, and reads the network status.
 */
namespace MelriLor.Core.Platform
{
	public interface INetworkConnectivity
	{
		void Start(string messageReceiverName);
		void Stop();
		NetworkState.Status GetNetworkState();
	}
}
