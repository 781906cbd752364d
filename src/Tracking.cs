/*
 * Stores tracking counters in the user state of Tracking.Instance.PrivateUserState. Each public
 * accessor builds a category key, such as "cu:sp:", "cu:ea:" or "ov:" followed by a numeric enum
 * value. GetKey then adds a "tr:" prefix, and the private typed getters and setters read or write
 * under that key. For example, the currency with enum value 3 is spent under "tr:cu:sp:3", and
 * OverallValue.Sessions lives under "tr:ov:110". Each setter writes the value and then immediately
 * calls StoreLocalDataLocally.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

public static class TrackingStorage
{
    public static int GetOverallSpent(RewardsManifest.CurrencyType type)
    {
        string key = "cu:sp:" + (int)type;
        return GetInt(key);
    }

    public static void SetOverallSpent(RewardsManifest.CurrencyType type, int value)
    {
        string key = "cu:sp:" + (int)type;
        SetInt(key, value);
    }

    public static int GetOverallEarned(RewardsManifest.CurrencyType type)
    {
        string key = "cu:ea:" + (int)type;
        return GetInt(key);
    }

    public static void SetOverallEarned(RewardsManifest.CurrencyType type, int value)
    {
        string key = "cu:ea:" + (int)type;
        SetInt(key, value);
    }

    /// <summary>
    /// Keys are built from these explicit numbers, not from the names. Changing a number moves that
    /// value to a different stored key.
    /// </summary>
    public enum OverallValue
    {
        PurchaseCount = 10,
        PurchaseAmount = 11,
        PurchaseCurrency = 12,

        Progress = 20,
        Performance = 30,

        LevelEnds = 40,
        LevelStarts = 50,

        AttemptsOnThisLevel = 60,

        MonstersInGachaAtLastDraw = 70,
        MonstersOwned = 80,

        LifetimePlaytime = 90,
        WorldProgress = 100,

        Sessions = 110,
        ActiveDays = 120,
        LastActiveDay = 130,
    }

    public static int GetInt(OverallValue type)
    {
        string key = "ov:" + (int)type;
        return GetInt(key);
    }

    public static void SetInt(OverallValue type, int value)
    {
        string key = "ov:" + (int)type;
        SetInt(key, value);
    }

    /// <summary>
    /// The value is read back through Convert.ToInt64, so it returns a whole number even though the
    /// type is double. A stored 2.7 comes back as 3.
    /// </summary>
    public static double GetLong(OverallValue type)
    {
        string key = "ov:" + (int)type;
        return GetLong(key);
    }

    public static void SetLong(OverallValue type, double value)
    {
        string key = "ov:" + (int)type;
        SetLong(key, value);
    }

    public static float GetFloat(OverallValue type)
    {
        string key = "ov:" + (int)type;
        return GetFloat(key);
    }

    public static void SetFloat(OverallValue type, float value)
    {
        string key = "ov:" + (int)type;
        SetFloat(key, value);
    }

    public static string GetString(OverallValue type)
    {
        string key = "ov:" + (int)type;
        return GetString(key);
    }

    public static void SetString(OverallValue type, string value)
    {
        string key = "ov:" + (int)type;
        SetString(key, value);
    }

    private static int GetInt(string input)
    {
        string key = GetKey(input);

        object value = Tracking.Instance.PrivateUserState.GetUserStateData(key);

        // A key that was never set reads as 0. Any stored type that Convert.ToInt32 accepts is
        // turned into an int.
        return value == null ? 0 : Convert.ToInt32(value);
    }

    private static void SetInt(string input, int value)
    {
        string key = GetKey(input);

        Tracking.Instance.PrivateUserState.SetUserStateData(key, value);
        // Data is persisted on every write, so each call to a setter saves the local state
        // immediately.
        Tracking.Instance.PrivateUserState.StoreLocalDataLocally();
    }


    private static double GetLong(string input)
    {
        string key = GetKey(input);

        object value = Tracking.Instance.PrivateUserState.GetUserStateData(key);

        return value == null ? 0 : Convert.ToInt64(value);
    }

    private static void SetLong(string input, double value)
    {
        string key = GetKey(input);

        Tracking.Instance.PrivateUserState.SetUserStateData(key, value);
        Tracking.Instance.PrivateUserState.StoreLocalDataLocally();
    }


    private static float GetFloat(string input)
    {
        string key = GetKey(input);

        object value = Tracking.Instance.PrivateUserState.GetUserStateData(key);

        // The stored object is turned to text and then parsed, so any value whose ToString form
        // float.Parse accepts can be read. A missing key gives 0.
        return value == null ? 0 : float.Parse(value.ToString());
    }

    private static void SetFloat(string input, float value)
    {
        string key = GetKey(input);

        Tracking.Instance.PrivateUserState.SetUserStateData(key, value);
        Tracking.Instance.PrivateUserState.StoreLocalDataLocally();
    }


    private static string GetString(string input)
    {
        string key = GetKey(input);

        object value = Tracking.Instance.PrivateUserState.GetUserStateData(key);

        // A missing key gives an empty string, not null.
        return value == null ? string.Empty : value.ToString();
    }

    private static void SetString(string input, string value)
    {
        string key = GetKey(input);

        Tracking.Instance.PrivateUserState.SetUserStateData(key, value);
        Tracking.Instance.PrivateUserState.StoreLocalDataLocally();
    }

    private static string GetKey(string input)
    {
        string k = "tr:" + input;

        return k;
    }

    private static string GetKey(OverallValue type, int levelIndex)
    {
        // Concatenating an enum uses its name, not its number. For example, AttemptsOnThisLevel
        // with level 4 becomes "tr:AttemptsOnThisLevel:4".
        return GetKey(type + ":" + levelIndex);
    }
}

public static class TrackingCurrencyExchangeUtil
{
    /// <summary>
    /// Maps short exchange codes to TrackingCurrencyExchange values. Each code appears once, since
    /// the collection initializer calls Add and would throw on a duplicate key.
    /// </summary>
    private static Dictionary<string, TrackingCurrencyExchange> s_ExchangeKeyType = new Dictionary<string, TrackingCurrencyExchange>()
    {
        {"mr", TrackingCurrencyExchange.MonsterRevive},
        {"mxp", TrackingCurrencyExchange.MonsterXPBoost},
        {"mhp", TrackingCurrencyExchange.MonsterHealing},
        {"mts", TrackingCurrencyExchange.MonsterStartTraining},
        {"mte", TrackingCurrencyExchange.MonsterSkipTraining},
        {"cm", TrackingCurrencyExchange.CaptureMonster},
        {"ca", TrackingCurrencyExchange.CaptureArtefact},
        {"rm", TrackingCurrencyExchange.RefreshMerc},
        {"bt", TrackingCurrencyExchange.BoostTeam},
        {"cus", TrackingCurrencyExchange.CleanUpStart},
        {"cue", TrackingCurrencyExchange.CleanUpSkip},
        {"gm", TrackingCurrencyExchange.GachaMonster},
        {"ga", TrackingCurrencyExchange.GachaArtefacts},
        {"gs", TrackingCurrencyExchange.GachaSurplus},
        {"ac", TrackingCurrencyExchange.AllianceCreate},
        {"as", TrackingCurrencyExchange.AllianceShield},
        {"al", TrackingCurrencyExchange.AllianceLeveling},
        {"weo", TrackingCurrencyExchange.WeeklyEventOffer},
        {"deo", TrackingCurrencyExchange.DailyEventOffer},
        {"bmpc", TrackingCurrencyExchange.BlackMarketPremiumCurrency},
        {"bmsf", TrackingCurrencyExchange.BlackMarketSoftCurrency},
        {"bmac", TrackingCurrencyExchange.BlackMarketAllianceCurrency},
        {"bmam", TrackingCurrencyExchange.BlackMarketAllianceMaterial},
        {"bmfk", TrackingCurrencyExchange.BlackMarketFactionKeys},
        {"bmhp", TrackingCurrencyExchange.BlackMarketHealthPotion},
        {"bmxp", TrackingCurrencyExchange.BlackMarketXPPotion},
        {"bmsp", TrackingCurrencyExchange.BlackMarketBoostPotion},
        {"bmms", TrackingCurrencyExchange.BlackMarketMonsterShards},
        {"bmmr", TrackingCurrencyExchange.BlackMarketRandomMonsterShards},
        {"bmar", TrackingCurrencyExchange.BlackMarketArtefact},
        {"bmrf", TrackingCurrencyExchange.BlackMarketRefresh},
    };

    public static TrackingCurrencyExchange GetTypeByKey(string key)
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown code and
        // ArgumentNullException for null.
        return s_ExchangeKeyType[key];
    }
}
