namespace MelriLor.Core
{
	/// <summary>
	/// Holds the device's quality profile, read when the boot initialises it.
	/// </summary>
	public class DeviceQualityManager : Singleton<DeviceQualityManager>
	{
		public DeviceQuality DeviceQuality { get; private set; }

		public void Initialise()
		{
			DeviceQuality = new DeviceQuality();
		}
	}
}
