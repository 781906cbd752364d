/*
 * Cheat-tool window with inspector-set labels for alliance level, experience, raw arc and five
 * faction keys, plus a target dropdown, add and subtract toggles and an amount ticker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIEditAlliance : CheatToolWindow
    {
        [SerializeField] protected Text m_levelLabel;
        [SerializeField] protected Text m_expLabel;
        [SerializeField] protected Text m_rawArcLabel;
        [SerializeField] protected Text m_factionKeyRedLabel;
        [SerializeField] protected Text m_factionKeyGreenLabel;
        [SerializeField] protected Text m_factionKeyBlueLabel;
        [SerializeField] protected Text m_factionKeyLightLabel;
        [SerializeField] protected Text m_factionKeyDarkLabel;
        [SerializeField] protected Dropdown m_targetDropdown;
        [SerializeField] protected Toggle m_operationAdd;
        [SerializeField] protected Toggle m_operationSub;
        [SerializeField] protected UITicker m_amount;
    }
}
