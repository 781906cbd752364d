using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

using DictStrStr = System.Collections.Generic.Dictionary<string, string>;

namespace MelriLor.FenbeLio
{
	public static class AuthType
	{
		public const string Guid = "guid";
		public const string Facebook="facebook";
		public const string Google="google";
		/// <summary>
		/// Alias of Guid, so anonymous and guid logins send the same "guid" string and cannot be
		/// told apart by value.
		/// </summary>
		public const string Anonymous = Guid;
	}

	public static class Constants
	{
		/// <summary>
		/// This is a const, so every build reports this same platform string.
		/// </summary>
		public const string FenbeLioPlatform = "android";
	}

	/// <summary>
	/// Shares its name with MM.Online.Error, so a file importing both namespaces must qualify each
	/// reference.
	/// </summary>
	public enum Error
	{
		None = 0,
		/// <summary>
		/// Matches the HTTP status number, unlike HTTPUnhandled and FenbeLioTimeOut, which sit in the
		/// 1000000 band.
		/// </summary>
		ServiceUnavailable = 503,

		// Client Errors : 1000 >
		Unknown = 1000,
		InternalError = 1001,

		// Common Errors 1100 >
		InvalidSession = 1100,
		ExpiredSession = 1101,
		OldAppVersion = 1150,

		// Social Network Errors
		InvalidFacebookToken = 1201,

		// Our API Errors
		InvalidGoogleToken = 1210,

		//Challenge Errors
		ChallengeNotFound = 1301,
		ChallengeUpdateError = 1302,

		// Store Errors : 1500 > 
		StorePurchaseInvalid = 1500,
		StorePurchasePending = 1501,
        StorePurchaseNoCurrency = 1502,

		// User Account Errors
		UserBanned = 5005,

		// Login Errors
		EmailAlreadyExists = 20001,
		LoginIncorrect = 20002,
		EmailNotRegistered = 20003,
		AuthTokenExpired = 20004,

		// Sync
		UserStateConflicted = 30001,

		// Reward
		RewardNotValid = 30010,
		RewardAlreadyClaimed = 30011,

		// GameCenter Errors
		GameCenterAlreadyExists = 40001,

		LoginFailed = 50001,
		BindFailed = 50002,
		CreateAccountFailed = 50003,
		UpgradeAccountFailed = 50004,

		// Promo code errors
		CodeNotFound = 60001,
		CodeUsed = 60002,
		CodeExpired = 60003,

		// JSON errors
		CodeBadJSON = 70001,

		//Match errors
		MatchInvalidMatch = 80001,
		MatchInvalidLeaderboard = 80002,
		MatchInvalidOpponent = 80003,
		MatchInvalidResult = 80004,
		MatchIncorrectHost = 80005,

		LeaderboardScoreNotANumber = 100001,

		// Generic HTTP Codes: 1000000 >
		HTTPUnhandled = 1000001,
		FenbeLioTimeOut = 1000002
	}
}
