// Stand-in for the Google Play Games plugin for Unity (PlayGamesPlatform, client configuration, player stats, saved games): never signed in, saved games report failure.
using System;

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		SuccessCached = -1,
		Success = 0,
		SignInRequired = 4
	}

	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames()
			{
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}

	public class PlayerStats
	{
		public float TotalSpendNext28Days { get; set; } = -1f;

		public bool HasTotalSpendNext28Days()
		{
			return TotalSpendNext28Days >= 0f;
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}

	public enum SavedGameRequestStatus
	{
		Success = 1,
		TimeoutError = -1,
		InternalError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public enum SelectUIStatus
	{
		SavedGameSelected = 1,
		UserClosedUI = 2,
		InternalError = -1,
		TimeoutError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}

	public interface ISavedGameMetadata
	{
		bool IsOpen { get; }
		string Filename { get; }
		string Description { get; }
		TimeSpan TotalTimePlayed { get; }
	}

	public interface IConflictResolver
	{
		void ChooseMetadata(ISavedGameMetadata chosenMetadata);
	}

	public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

	public struct SavedGameMetadataUpdate
	{
		/// <summary>
		/// These builder methods drop their values, so Build gives an empty update, unlike the
		/// plugin's builder, which carries them.
		/// </summary>
		public struct Builder
		{
			public Builder WithUpdatedDescription(string description)
			{
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				return this;
			}

			public Builder WithUpdatedPngCoverImage(byte[] newPngCoverImage)
			{
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate();
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;
	using GooglePlayGames.BasicApi.SavedGame;

	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform s_instance;

		private readonly ISavedGameClient m_savedGameClient = new SignedOutSavedGameClient();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new PlayGamesPlatform();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// The configuration is dropped here, whereas the plugin keeps it for the platform it
		/// activates.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
		}

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public ISavedGameClient SavedGame
		{
			get { return m_savedGameClient; }
		}

		/// <summary>
		/// Calls back false at once whether silent or not, where the plugin attempts a sign-in.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent)
		{
			callback(false);
		}

		public bool IsAuthenticated()
		{
			return false;
		}

		/// <summary>
		/// Calls back at once with SignInRequired and default stats, whose spend of -1 makes
		/// HasTotalSpendNext28Days false.
		/// </summary>
		public void GetPlayerStats(Action<CommonStatusCodes, PlayerStats> callback)
		{
			callback(CommonStatusCodes.SignInRequired, new PlayerStats());
		}

		private class SignedOutSavedGameClient : ISavedGameClient
		{
			/// <summary>
			/// The conflict callback is never called; each request ends at once with
			/// AuthenticationError and null metadata.
			/// </summary>
			public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
			{
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
			}

			public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
			{
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
			}

			public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
			}

			public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
			{
				callback(SelectUIStatus.AuthenticationError, null);
			}
		}
	}
}
