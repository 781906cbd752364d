using UnityEngine;

/// <summary>
/// Screen measures: the density in dots per inch (160 when the device does not say) and the height in pixels.
/// </summary>
public static class ScreenUtils
{
	public static float DPI
	{
		get { return Screen.dpi > 0f ? Screen.dpi : 160f; }
	}

	public static float NativeHeight
	{
		get { return Screen.height; }
	}
}
