using System;

/// <summary>
/// The device's runtime permissions. This build asks for none, so every permission is allowed.
/// </summary>
public class PermissionsManager : MelriLor.Core.Singleton<PermissionsManager>
{
	public enum Permission
	{
		ReadExternalStorage,
		WriteExternalStorage,
	}

	public bool IsPermissionAllowed(Permission permission)
	{
		return true;
	}

	public bool ShouldShowRequestPermissionRationale(Permission permission)
	{
		return false;
	}

	public void RequestPermissions(Action<bool> onResult, params Permission[] permissions)
	{
		onResult(true);
	}

	public void SendUserToSettings()
	{
	}
}
