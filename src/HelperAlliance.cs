/*
 * Shows the alliance helper slot in one of five states: locked, join, wait, loading or ready
 * helper. RefreshFriendHelper hides every slot, then checks whether the alliance is enabled,
 * whether the player is logged in and whether a current alliance monster exists, in that order. It
 * shows the first matching slot and returns the helper's monster, or null. The helper's alias
 * comes from the cached alliance members, or from a member request when that member is not cached
 * yet.
 */
using Definitions;
using MM;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HelperAlliance : MonoBehaviour
{
    [SerializeField]
    private GameObject m_helpeSlot;
    [SerializeField]
    private GameObject m_lockedSlot;
    [SerializeField]
    private GameObject m_joinSlot;
    [SerializeField]
    private GameObject m_waitSlot;
    [SerializeField]
    private GameObject m_loadingSlot;

    [SerializeField]
    private Text m_unlockLevel;
    [SerializeField]
    private Text m_allianceMemberName;

    [SerializeField]
    private TextTimer m_timer;

    [SerializeField]
    private HelperSelectPopulator m_helperSelect;


    public AllianceMonster HelperMonster { get; private set; }

    void Awake()
    {
        // The unlock message is localized once, with the alliance's required master level as its
        // parameter.
        m_unlockLevel.text = Singleton<Localization>.Instance.TranslateWithParameter("HELPER_ALLIANCE_UNLOCK", Singleton<PlayerState>.Instance.Alliance.MasterLevelRequired);
    }

    private void HideAll()
    {
        m_lockedSlot.SetActive(false);
        m_joinSlot.SetActive(false);
        m_waitSlot.SetActive(false);
        m_helpeSlot.SetActive(false);
        m_loadingSlot.SetActive(false);
    }

    public MonsterDefinition RefreshFriendHelper()
    {
        // Hiding everything first means only the slot chosen below stays visible.
        HideAll();

        if (!NUF.AllianceEnabled())
        {
            m_lockedSlot.SetActive(true);

            return null;
        }

        if (!Singleton<PlayerState>.Instance.Alliance.IsLoggedIn)
        {
            m_joinSlot.SetActive(true);

            return null;
        }

        HelperMonster = Singleton<PlayerState>.Instance.Helper.CurrentAllianceMonster;

        if (HelperMonster == null)
        {
            // With no helper yet, the wait slot counts down to the next alliance helper time.
            m_timer.Expires = Singleton<PlayerState>.Instance.Helper.NextAllianceAvailable;
            m_waitSlot.SetActive(true);

            return null;
        }

        long fenbelioUserId = HelperMonster.AllianceUserFenbeLioId;
        AllianceMember member = Singleton<PlayerState>.Instance.Alliance.GetMemberWithID(fenbelioUserId);

        if (member != null)
        {
            PopulateAllianceHelperName(member);
        }
        else
        {
            // The helper slot is shown at once; the name label is filled only when the coroutine
            // finishes.
            StartCoroutine(FetchMembers(fenbelioUserId));
        }
        
        HideLoading();
        m_helpeSlot.SetActive(true);

        return HelperMonster.Monster;
    }

    private IEnumerator FetchMembers(long fenbelioUserID)
    {
        MM.Online.Requests.GetMembers request = MM.Online.Requests.AllianceRequest.GetMembers();

        yield return request;
        
        // After the request the member is looked up again in the player's alliance state; if it is
        // still not found, the name label is hidden.
        AllianceMember allianceHelperMember = Singleton<PlayerState>.Instance.Alliance.GetMemberWithID(fenbelioUserID);
        if (allianceHelperMember != null)
        {
            PopulateAllianceHelperName(allianceHelperMember);
        }
        else
        {
            m_allianceMemberName.gameObject.SetActive(false);
        }
    }

    private void PopulateAllianceHelperName(AllianceMember member)
    {
        m_allianceMemberName.text = member.Alias;
        m_allianceMemberName.gameObject.SetActive(true);
    }

    public void ShowLoading()
    {
        HideAll();
        m_loadingSlot.SetActive(true);
    }

    public void HideLoading()
    {
        m_loadingSlot.SetActive(false);
    }
}
