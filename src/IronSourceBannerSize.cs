using UnityEngine;

#if UNITY_IOS
#endif

public enum IronSourceBannerPosition
{
	TOP = 1,
	BOTTOM = 2
}

public enum IronSourceBannerSize
{
	BANNER = 1,
	LARGE_BANNER = 2,
	RECTANGLE_BANNER = 3
}
