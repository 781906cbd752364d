/*
 * Maps each ErrorType to a numeric code and a localisation key, builds translated error strings,
 * logs them and opens the error popup. ErrorInfo holds one code, key and show-code flag, and the
 * static Data table holds one ErrorInfo per known type. The string builders translate the key and
 * append the code only when ShowCode is set. LaunchPopup falls back to the Unknown entry and can
 * replace the description without changing the shared table.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.FenbeLio;
using Error          = MelriLor.FenbeLio.Error;

namespace MM
{
    /// <summary>
    /// Read-only once constructed, because all setters are private.
    /// </summary>
    public class ErrorInfo
    {
        public ErrorInfo(string code, string description, bool showCode = false)
        {
            Code        = code;
            Description = description;
            ShowCode    = showCode;
        }

        #region Properties

        public string Code
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public bool ShowCode
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Translates the key and, when ShowCode is set, adds two line breaks and the code; for
        /// example PurchaseFailure gives the translated text, a blank line, then 5007.
        /// </summary>
        public string GetDescriptionWithCode()
        {
            string description = Singleton<Localization>.Instance.Translate(Description);
            return ShowCode ? description + "\n\n" + Code : description;
        }
    }

    public static class MMError
    {
        /// <summary>
        /// Several types share one key and differ only by code; for example ID_CANNOT_CONNECT
        /// serves 5004, 5009, 6001, 6004 and 6005, with 5009 not showing its code. The collection
        /// initializer calls Add, so a repeated key would throw when the class is first used.
        /// </summary>
        public static readonly Dictionary<ErrorType, ErrorInfo> Data = new Dictionary<ErrorType, ErrorInfo>
        {
            { ErrorType.Unknown,                                    new ErrorInfo("1000",   "ID_UNKNOWN_ERROR") },
            { ErrorType.CannotAfford,                               new ErrorInfo("4000",   "ID_CANNOT_AFFORD") },

            // Store errors
            { ErrorType.RestorePurchasesFailure,                    new ErrorInfo("5004",   "ID_CANNOT_CONNECT",                    true) },
            { ErrorType.PurchaseFailure,                            new ErrorInfo("5007",   "ID_PURCHASE_FAILED",                   true) },
            { ErrorType.VerificationFailure,                        new ErrorInfo("5008",   "ID_PURCHASE_FAILED",                   true) },
            { ErrorType.StoreOffline,                               new ErrorInfo("5009",   "ID_CANNOT_CONNECT") },

            // Ad errors
            { ErrorType.NoVideosAvailable,                          new ErrorInfo("5006",   "ID_NO_VIDEOS_AVAILABLE") },
            { ErrorType.NetworkStateOffline,                        new ErrorInfo("5010",   "ID_NETWORK_OFFLINE") },
            { ErrorType.VideosWatched,                              new ErrorInfo("5011",   "ID_VIDEOS_WATCHED") },

            // User Errors
            { ErrorType.UserBanned,                                 new ErrorInfo("5005",   "ID_ONLINE_SERVICE_BANNED",             true) },

            // Pcube connection errors
            { ErrorType.PayloadDownloadFailed,                      new ErrorInfo("6000",   "ID_FENBELIO_PAYLOAD_FAILED", true) },
            { ErrorType.CannotConnectTimeout,                       new ErrorInfo("6001",   "ID_CANNOT_CONNECT",                    true) },
            { ErrorType.LostFenbeLioConnection,                       new ErrorInfo("6002",   "ID_LOST_FENBELIO_CONNECTION",            true) },
            { ErrorType.OnlineRequired,                             new ErrorInfo("6003",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.CannotConnectNoPayload,                     new ErrorInfo("6004",   "ID_CANNOT_CONNECT",                    true) },
            { ErrorType.CannotConnectNoLeaderboardAnnouncement,     new ErrorInfo("6005",   "ID_CANNOT_CONNECT",                    true) },
            { ErrorType.CannotConnectFenbeLioLogin,                   new ErrorInfo("6006",   "ID_ONLINE_SERVICE_FAILED",             true) },

            // Public userstate errors
            { ErrorType.PublicUserStateInvalid,                     new ErrorInfo("6500",   "ID_PUBLIC_USER_STATE_INVALID",         true) },
            { ErrorType.PublicUserStatePushFailure,                 new ErrorInfo("6501",   "ID_PUBLIC_USER_STATE_PUSH_FAILURE",    true) },
            { ErrorType.PublicUserStateInvalidCard,                 new ErrorInfo("6502",   "ID_PUBLIC_USER_STATE_INVALID_CARD",    true) },

            // Private userstate errors
            { ErrorType.PrivateUserStateInvalid,                    new ErrorInfo("6800",   "ID_PRIVATE_USER_STATE_INVALID") },
            { ErrorType.PrivateUserStateSyncFailure,                new ErrorInfo("6801",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.PrivateUserStateInvalidCard,                new ErrorInfo("6802",   "ID_PRIVATE_USER_STATE_INVALID_CARD") },

            // Match request errors
            { ErrorType.MatchExpired,                               new ErrorInfo("7001",   "ID_FENBELIO_MATCH_EXPIRED") },
            { ErrorType.MatchResultsSubmissionFailure,              new ErrorInfo("7002",   "ID_FENBELIO_RESULTS_SUBMIT_FAILURE") },
            { ErrorType.TournamentExpired,                          new ErrorInfo("7003",   "ID_TOURNAMENT_EXPIRED") },
            { ErrorType.InvalidOpponent,                            new ErrorInfo("7004",   "ID_INVALID_OPPONENT") },
            { ErrorType.NoOpponentsFound,                           new ErrorInfo("7005",   "ID_NO_OPPONENTS_FOUND",                true) },
            { ErrorType.MatchRefreshSubmissionFailure,              new ErrorInfo("7006",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.UserMessageSendFailure,                     new ErrorInfo("7007",   "ID_USER_MESSAGE_SEND_FAILURE",         true) },
            { ErrorType.FindMatchesReturnedError,                   new ErrorInfo("7008",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.NoLeaguesFound,                             new ErrorInfo("7009",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.MatchResultsOpponentUserStateInvalid,       new ErrorInfo("7010",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.MatchResultsMonsterProfileInvalid,          new ErrorInfo("7011",   "ID_ONLINE_SERVICE_FAILED",             true) },

            // Leaderboards errors
            { ErrorType.InvalidLeaderboardName,                     new ErrorInfo("8001",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.RequestLeaderboardError,                    new ErrorInfo("8002",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.RequestTopScoresError,                      new ErrorInfo("8003",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.LeaderboardCacheRequestTimeout,             new ErrorInfo("8004",   "ID_ONLINE_SERVICE_FAILED",             true) },

            // Rewards errors
            { ErrorType.InvalidRewardData,                          new ErrorInfo("9001",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.RewardRequest,                              new ErrorInfo("9002",   "ID_ONLINE_SERVICE_FAILED",             true) },
            { ErrorType.RewardTiersInvalid,                         new ErrorInfo("9003",   "ID_ONLINE_SERVICE_FAILED",             true) },

            { ErrorType.DownloadingImageFailed,                     new ErrorInfo("9500",   "ID_DOWNLOADING_IMAGE_FAILED",          true) },

            { ErrorType.GameManifestChanged,                        new ErrorInfo("20000",  "ERROR_BOOT") }
        };

        /// <summary>
        /// Logs a message based on the type, should be a last resort error reporting thats purely for debugging.
        /// </summary>
        public static void Log(ErrorType type)
        {
            // An unmapped type logs an empty message after the lookup's own error.
            Debug.LogError(GetErrorString(type));
        }

        /// <summary>
        /// Handles the service-layer Error enum, which has no entry in Data.
        /// </summary>
        public static void Log(Error type)
        {
            Debug.LogError(GetErrorString(type));
        }
        public static void Log(ErrorType type, params object[] parameters)
        {
            Debug.LogError(GetErrorString(type, parameters));
        }

        public static string GetErrorString(ErrorType type)
        {
            // An unmapped type returns an empty string instead of throwing.
            if (!Data.ContainsKey(type))
            {
                Debug.LogError("ErrorType not included in our ErrorCodes dictionary! Will not display.");
                return string.Empty;
            }

            ErrorInfo error = Data[type];
            // Null entries are tolerated here, though none exist in the table.
            return (error != null) ? error.GetDescriptionWithCode() : string.Empty;
        }

        public static string GetErrorString(Error type)
        {
            string error = Singleton<Localization>.Instance.Translate("ID_FENBELIO_ERROR");

            // Every Error value shares one translated message, and the enum's numeric value is put
            // in front; for example a value of 42 gives "42: " followed by that message.
            return ((int)type).ToString() + ": " + error;
        }

        public static string GetErrorString(ErrorType type, params object[] parameters)
        {
            // Unlike the overload above, this one puts the code on the same line after a colon and
            // does not check the entry for null.
            if (!Data.ContainsKey(type))
            {
                Debug.LogError("ErrorType not included in our ErrorCodes dictionary! Will not display.");
                return string.Empty;
            }

            ErrorInfo error = Data[type];
            // The parameters are passed into the translation of the entry's key.
            string translated = Singleton<Localization>.Instance.TranslateWithParameter(error.Description, parameters);
            
            // For example PurchaseFailure gives the translated text, then ": 5007".
            return (error.ShowCode) ? translated + ": " + error.Code: translated;
        }

        /// <summary>
        /// Launches a pop up with the MM error string.  And returns the ErrorContext for the sake of being able to connect to popup button actions.
        /// </summary>
        /// <param name="errorMessage">Pass this in to override the error description of the given type.</param>
        public static ErrorContext LaunchPopup(ErrorType type, string errorMessage = null)
        {
            ErrorInfo error = null;

            // Unmapped types fall back to the Unknown entry, so a popup is still shown, unlike
            // GetErrorString, which returns an empty string.
            if ( Data.ContainsKey(type) )
            {
                error = Data[type];
            }
            else
            {
                error = Data[ErrorType.Unknown];
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // A new ErrorInfo keeps the entry's code and show-code flag and takes the new
                // description, leaving the shared Data entry unchanged.
                error = new ErrorInfo(error.Code, errorMessage, error.ShowCode);
            }

            var context = new ErrorContext(error, "OK", null, ButtonType.CTP, ButtonType.Normal, "ERROR");
            SceneSingleton<ErrorPopup>.Instance.Show(context);

            // The returned instance is the same one passed to Show.
            return context;
        }
    }
}
