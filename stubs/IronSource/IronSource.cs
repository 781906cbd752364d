// Stand-in for the IronSource ads SDK: no ads here, so a rewarded video is never shown and no callback comes back.
public class IronSource
{
	public static readonly IronSource Agent = new IronSource();

	public void showRewardedVideo(string placementName)
	{
	}
}
