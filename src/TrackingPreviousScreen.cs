/*
 * Keeps the last accepted screen name and the last previous-action kind in shared static state,
 * then copies both onto an analytics event as strings.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TrackingPreviousScreen
{
    public static PreviousActionEnum PreviousAction;

    private static string s_last;
    private static List<string> m_blackList = new List<string>() {"Frame", "CampaignAllianceButtons", "Events", "CheatToolButton", "Store", "EventDailyEnterPopup" };

    public static void SetLastScreen(string name)
    {
        // Blacklisted names are ignored, so the earlier screen stays recorded.
        if (m_blackList.Contains(name))
        {
            return;
        }

        s_last = name;

    }

    public static string GetLastScreen()
    {
        return s_last;
    }

    public static void AddPreviousUI(MelriLor.Analytics.AnalyticEvent e)
    {
        e.AddString("PreviousAction", PreviousAction.ToString());
        // Stays null until SetLastScreen first accepts a name.
        e.AddString("PreviousUI", GetLastScreen());
    }

    public enum PreviousActionEnum
    {
        Hamburguer, TopRight, OutOfResource, MercRefresh
    }
}
