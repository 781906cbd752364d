
/*
 * Row component with labels for a monster's name, tier and level.
 */
using UnityEngine;
using UnityEngine.UI;

using Definitions;

namespace MM.CheatTools
{
    public class UIMonsterItem : MonoBehaviour
    {
        [SerializeField] protected Text m_monsterLabel;
        [SerializeField] protected Text m_tierLabel;
        [SerializeField] protected Text m_levelLabel;
    }
}
