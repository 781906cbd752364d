/*
 * Lists the client-side error kinds, numbered implicitly from Unknown at 0 up to the ErrorTypeMax
 * sentinel.
 */
namespace MM
{
	public enum ErrorType
	{
		/// <summary>
		/// Unknown is 0, so it is what a default or uninitialised ErrorType holds.
		/// </summary>
		Unknown,
		CannotAfford,
		StoreOffline,
		PurchaseFailure,
		VerificationFailure,
		RestorePurchasesFailure,
		NoVideosAvailable,
		VideosWatched,
		PayloadDownloadFailed,
		CannotConnectTimeout,
		LostFenbeLioConnection,
		OnlineRequired,
		CannotConnectNoPayload,
		CannotConnectNoLeaderboardAnnouncement,
		CannotConnectFenbeLioLogin,
		NetworkStateOffline,
		GameManifestChanged,
		PublicUserStateInvalid,
		PublicUserStatePushFailure,
		PublicUserStateInvalidCard,
		PrivateUserStateInvalid,
		PrivateUserStateSyncFailure,
		PrivateUserStateInvalidCard,
		MatchExpired,
		MatchResultsSubmissionFailure,
		TournamentExpired,
		InvalidOpponent,
		NoOpponentsFound,
		MatchRefreshSubmissionFailure,
		UserMessageSendFailure,
		FindMatchesReturnedError,
		NoLeaguesFound,
		MatchResultsOpponentUserStateInvalid,
		MatchResultsMonsterProfileInvalid,
		InvalidLeaderboardName,
		RequestLeaderboardError,
		RequestTopScoresError,
		LeaderboardCacheRequestTimeout,
		InvalidRewardData,
		RewardRequest,
		RewardTiersInvalid,
		DownloadingImageFailed,
		UserBanned,
		/// <summary>
		/// ErrorTypeMax is 43, which is the count of the real kinds before it. Inserting a member
		/// mid-list renumbers every later one.
		/// </summary>
		ErrorTypeMax,
	}
}
