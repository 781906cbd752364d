/*
 * Cheat-tool window with a current-city label, a container for the node list and a map node
 * prefab.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIUnlockMapNodes : CheatToolWindow
    {
        [SerializeField] protected Text m_currentCity;
        [SerializeField] protected Transform m_nodeListContainer;
        [SerializeField] protected GameObject m_mapNodePrefab;
    }
}
