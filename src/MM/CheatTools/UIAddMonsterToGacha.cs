/*
 * A cheat-tool window with references for a gacha list container, its item prefab, a monster-type
 * dropdown and an add button.
 */
using MelriLor.FenbeLio;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIAddMonsterToGacha: CheatToolWindow
    {
        [SerializeField]
        protected Transform m_gachaListContainer;

        [SerializeField]
        protected GameObject m_gachaItemPrefab;

        [SerializeField]
        protected Dropdown m_monsterType;

        [SerializeField]
        protected Button m_addMonsterButton;
    }
}
