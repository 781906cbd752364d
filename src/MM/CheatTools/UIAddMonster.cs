/*
 * A cheat-tool window with references for a monster list container and its item prefab, UITicker
 * controls for tier and level, a monster-type dropdown and an add button.
 */
using MelriLor.FenbeLio;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIAddMonster: CheatToolWindow
    {
        [SerializeField]
        protected Transform m_monsterListContainer;

        [SerializeField]
        protected GameObject m_monsterItemPrefab;

        [SerializeField]
        protected UITicker m_tier;

        [SerializeField]
        protected UITicker m_level;

        [SerializeField]
        protected Dropdown m_monsterType;

        [SerializeField]
        protected Button m_addMonsterButton;
    }
}
