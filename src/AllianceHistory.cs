/*
 * Serialized inspector references for an alliance audit screen: a list container, an entry prefab,
 * an action dropdown and three id text fields, with no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllianceHistory : MonoBehaviour
{    
    [SerializeField]
    private Transform m_auditListContainer;
    
    [SerializeField]
    private AllianceHistoryEntry m_historyEntryPrefab;

    [SerializeField]
    private Dropdown m_action;
    
    [SerializeField]
    private Text m_authUserId;

    [SerializeField]
    private Text m_affectedUserId;

    [SerializeField]
    private Text m_allianceId;

    /// <summary>
    /// Static and shared by every instance and subclass; its one entry marks request bodies as
    /// JSON.
    /// </summary>
    protected static Dictionary<string, string> s_headers = new Dictionary<string, string> () {
        { "content-type", "application/json" }
    };
}
