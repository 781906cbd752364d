using System;
using MelriLor.Advertising;

/// <summary>
/// The game's rewarded videos over the advertising providers: caches a placement, tells when a video is ready
/// and, once one has been shown, whether it earned its reward.
/// </summary>
public class MMAdvertising : SceneSingleton<MMAdvertising>
{
	public static event Action VideoAdvertReadyEvent = delegate { };
	public static event Action<bool, MMAdDefinition> VideoAdvertFinishedEvent = delegate { };
	public static event Action<MMAdDefinition> CachePlacementEvent = delegate { };

	private Video m_video;
	private MMAdDefinition m_showing;

	public MMAdDefinition LastPlacement { get; private set; }

	private void OnEnable()
	{
		Advertising.VideoReady += OnVideoReady;
	}

	private void OnDisable()
	{
		Advertising.VideoReady -= OnVideoReady;
	}

	public void CacheVideo(MMAdDefinition placement)
	{
		LastPlacement = placement;
		Advertising.CacheVideo(placement.placementId);
		CachePlacementEvent(placement);
	}

	public bool IsVideoAvailable()
	{
		return GetVideoState() == Video.AdState.Ready;
	}

	public Video.AdState GetVideoState()
	{
		Video video = Advertising.GetVideo();
		return video != null ? video.State : Video.AdState.Invalid;
	}

	/// <summary>
	/// Without a ready video the placement finishes at once, unrewarded.
	/// </summary>
	public void ShowVideo(MMAdDefinition placement)
	{
		Video video = Advertising.GetVideo();
		if (video == null || video.State != Video.AdState.Ready)
		{
			VideoAdvertFinishedEvent(false, placement);
			return;
		}

		m_video = video;
		m_showing = placement;
		m_video.Finished += OnVideoFinished;
		if (!m_video.Show())
		{
			m_video.Finished -= OnVideoFinished;
			VideoAdvertFinishedEvent(false, placement);
		}
	}

	private void OnVideoFinished(Video video)
	{
		video.Finished -= OnVideoFinished;
		VideoAdvertFinishedEvent(video.AwardUser, m_showing);
	}

	private void OnVideoReady()
	{
		VideoAdvertReadyEvent();
	}
}
