/*
 * Cheat-tool window with a monster dropdown, labels for tier, level, experience, shards and
 * health, a target dropdown, add and subtract toggles and an amount ticker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIEditMonsters : CheatToolWindow
    {
        [SerializeField] protected Dropdown m_monstersDropdown;
        [SerializeField] protected Text m_tierLabel;
        [SerializeField] protected Text m_levelLabel;
        [SerializeField] protected Text m_expLabel;
        [SerializeField] protected Text m_shardsLabel;
        [SerializeField] protected Text m_healthLabel;
        [SerializeField] protected Dropdown m_targetDropdown;
        [SerializeField] protected Toggle m_operationAdd;
        [SerializeField] protected Toggle m_operationSub;
        [SerializeField] protected UITicker m_amount;
    }
}
