using MelriLor.FenbeLio;

namespace MM.Online
{
	/// <summary>
	/// Values are explicit, so adding members never renumbers a code; each group keeps to the
	/// numeric band its comment names.
	/// </summary>
	public enum Error
	{
		None = 0,

		// Client Errors : 1000 > 
		UnknownError = 1000,
		/// <summary>
		/// Same number as InternalError in MelriLor.FenbeLio.Error, as are UnknownError 1000,
		/// CreateAccountFailed 50003, HTTPUnhandled and TimeOut.
		/// </summary>
		InternalError = 1001,
		BadRequest = 1003,
		/// <summary>
		/// This is 1004, while MelriLor.FenbeLio.Error.ExpiredSession is 1101, and a cast between the
		/// two enums converts by number, not by name.
		/// </summary>
		ExpiredSession = 1004,

		// Login Errors
		CreateAccountFailed = 50003,

		// Alliance Errors : 10000 >
		AllianceCreateInvalidLevelRequirement = 10001,
		AllianceNameInUse = 10002,
		CreateAllianceFailed = 10003,
		UserNotInAlliance = 10004,
		UserAlreadyInAlliance = 10005,
		InsufficientCurrency = 10006,
		AllianceFull = 10007,
		AllianceNoneFound = 10008,
		AlliancePermissionFail = 10009,
		AllianceAlreadyUnderAttack = 10010,
		AllianceAlreadyAttacking = 10011,
		AllianceUnderAttack = 10012,
		AllianceCreateFreeForbidden = 10013,
		AllianceMetaOutOfSync = 10020,
		AllianceMetaNoData = 10021,
		VaultInviteOff = 10022,
		AllianceLevelingPurchaseMismatch = 10023,
		AllianceLevelingPurchaseUnavailable = 10024,
		AllianceUserAlreadyKicked = 10025,

		// Battle Errors : 10030 >
		BattleExpired = 10030,
		InvalidBattleState = 10031,
		BattleSubmitWrongMonsters = 10032,
		InvalidVault = 10033,
		BattleReviveAlreadyUsed = 10034,

		// Gacha Errors : 10040 >
		GachaNoMonsters = 10040,
		GachaFreePlayNotAvailable = 10041,

		IVINoRewardsPending = 10042,

		// Event error messages 10050 > 
		EventRewardExpiredOrInvalid = 10050,
		InvalidEventRewardMessage = 10051,
		EventRewardAlreadyClaimed = 10052,
		EventRewardClaimFailed = 10053,

		// Training Errors : 10060 >
		TrainingNotFinished = 10060,
		TrainingInsufficientShards = 10061,
		TrainingMonsterNotTraining = 10062,
		TrainingCannotTrainAtPresent = 10063,                                    

		// Wallet Errors : 10080 >
		WalletInsufficientSocialCurrency = 10080,
		WalletInsufficientSoftCurrency = 10081,
		WalletInsufficientPremiumCurrency = 10082,
		WalletInsufficientAllianceCurrency = 10083,

        // Inventory Errors : 10084 >
        InventoryInsufficientPotions = 10084,
        /// <summary>
        /// Inventory starts at 10084, straight after the wallet codes, so the wallet band has no
        /// free code left.
        /// </summary>
        InventoryMonsterAlreadyMaxHealth = 10085,
        InventoryCannotHealMonster = 10086,
        InventoryCannotBoostXPMonster = 10087,
		InventoryMonsterXPLevelCapped = 10088,
		InventoryInvalidBoostLevel = 10089,

		// Artefact errors 10090 >
		ArtefactNotFound = 10090,
		/// <summary>
		/// Artefact, mercenary and potion codes fill 10090 to 10094 with no gap between the groups.
		/// </summary>
		ArtefactMonsterNotFound = 10091,
		ArtefactNotAttachedToMonster = 10092,

		// Mercenary errors : 10093 >
		MercenaryInvalidUserMonster = 10093,

		// Potion errors : 10094 >
		PotionInvalidUserMonster = 10094,

        // Map Errors : 10110 >
        MapCleanupAlreadyStarted = 10110,
        MapCleanupAlreadyFinished = 10111,
        MapCleanupNotFinished = 10112,
        MapCleanupNotStarted = 10113,
        MapCleanupNotEnoughStars = 10114,
        MapNodeNotUnlocked = 10115,
        MapCityNotEnoughStars = 10116,
        MapCityNotFound = 10117,

        FriendHelperInvalidFriends = 10130,

		// IAP
		ReceiptAlreadyClaimed = 10140,
		ReceiptVerifyFailed = 10141,

        // Raid Attack Battle Errors 10150 : >
        RaidAttackTeamAlreadySet = 10150,
        RaidAttackTeamNeedsReclaim = 10151,
        RaidAttackUserCompleted = 10152,
        RaidAttackBattleQuit = 10153,
		RaidExpiredOrInvalid = 10154,

        // Raid Attack Errors 10160 : >
        RaidExpired = 10160,
        RaidOpponentAlreadyDefeated = 10161,
        RaidOpponentUnderAttack = 10162,
        RaidNoAlliancesFound = 10163,
		SyndicateAlreadyInRaid = 10164,

		/// <summary>
		/// MM.ErrorType.GameManifestChanged is 16, so the two members with this name do not share a
		/// value.
		/// </summary>
		GameManifestChanged = 20000,

		// Generic HTTP Codes: 1000000 >
		HTTPUnhandled = 1000001,
		TimeOut = 1000002,
	}

	public enum FactionType
	{
		Red,
		Blue,
		Green,
		Dark,
		Light,
	}
}
