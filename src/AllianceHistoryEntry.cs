/*
 * Label references for one alliance history row, plus a static table that turns action names into
 * coloured past-tense verb phrases for the row's sentence.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllianceHistoryEntry : MonoBehaviour
{

    [SerializeField]
    protected Text m_allianceLabel;

    [SerializeField]
    protected Text m_userLabel;

    [SerializeField]
    protected Text m_authUserRoleLabel;

    [SerializeField]
    protected Text m_affectedUserLabel;
    
    [SerializeField]
    protected Text m_actionLabel;

    [SerializeField]
    protected Text m_dateLabel;

    [SerializeField]
    protected Text m_sentenceLabel;

    #region helpers

    /// <summary>
    /// Keys are action names and values use rich-text colour tags; Promote, Demote and Kick hold a
    /// {0} slot for string.Format, so Kick formatted with X yields a red "kicked", then X in cyan,
    /// then "from".
    /// </summary>
    static Dictionary<string, string> s_verbs = new Dictionary<string, string>() {
        { "Leave", "<color=red>left</color>" },
        { "Join", "<color=green>joined</color>" },
        { "Create", "<color=green>created</color>" },
        { "Promote", "<color=silver>promoted</color> <color=cyan>{0}</color>" },
        { "Demote", "<color=red>demoted</color> <color=cyan>{0}</color>" },
        { "Kick", "<color=red>kicked</color> <color=cyan>{0}</color> from" },
        { "Delete", "deleted alliance" }
    };


    #endregion
}
