/*
 * Cheat-tool window with labels for level and experience, a target dropdown, add and subtract
 * toggles and an amount ticker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIEditMaster : CheatToolWindow
    {
        [SerializeField] protected Text m_levelLabel;
        [SerializeField] protected Text m_expLabel;
        [SerializeField] protected Dropdown m_targetDropdown;
        [SerializeField] protected Toggle m_operationAdd;
        [SerializeField] protected Toggle m_operationSub;
        [SerializeField] protected UITicker m_amount;
    }
}
