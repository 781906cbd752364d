/*
 * Fills one alliance leaderboard row from plain values: rank, name, level, score and a faction
 * sigil looked up from the sigil data. The leaderboard screen builds its rows from the Large and
 * Small subclasses.
 */
using MM.Online;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public abstract class AllianceLeaderboardEntry : MonoBehaviour
{
    [SerializeField]
    private Text m_rankText;

    [SerializeField]
    private Text m_nameText;

    [SerializeField]
    private Text m_levelText;
    [SerializeField]
    private SmartText m_arcValueText;

    [SerializeField]
    protected Image m_sigilNode;

    [SerializeField]
    private AllianceSearchSigilData m_sigilData;

    public virtual void Initialise(int rank, int level, string name, long arcValue, FactionType factionType)
    {
        m_sigilNode.sprite = m_sigilData.GetImageForFaction(factionType);
        m_nameText.text = name;
        m_levelText.text = level.ToString();
        // N0 adds group separators and drops decimals, so rank 12345 shows as 12,345 under an
        // English culture.
        m_rankText.text = rank.ToString("N0");
        // The score follows an inline image tag in SmartText markup and uses the same N0 format.
        m_arcValueText.text = string.Format("<img=arc_raw/> {0}", arcValue.ToString("N0"));
    }
}
