/*
 * Declares a static DamageIsReduced flag, serialized enemy and player monster button objects, and
 * two lists for such buttons that start empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class DebugScreen : MonoBehaviour
{
    public static bool DamageIsReduced;
    private List<GameObject> m_enemyMonsterButtons = new List<GameObject>();
    private List<GameObject> m_playerMonsterButtons = new List<GameObject>();

    [SerializeField]
    private GameObject m_enemyMonsterButton;
    
    [SerializeField]
    private GameObject m_playerMonsterButton;
}
