/*
 * Cheat-tool window with labels for four currencies and three potion counts, an action dropdown,
 * add and subtract toggles and an amount ticker.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIModifyCurrenciesAndPotions : CheatToolWindow
    {
        [SerializeField] protected Text m_softCurrency;
        [SerializeField] protected Text m_socialCurrency;
        [SerializeField] protected Text m_premiumCurrency;
        [SerializeField] protected Text m_allianceCurrency;
        [SerializeField] protected Text m_xpPotions;
        [SerializeField] protected Text m_healthPotions;
        [SerializeField] protected Text m_boostPotions;
        [SerializeField] protected Dropdown m_actionDropdown;
        [SerializeField] protected Toggle m_operationAdd;
        [SerializeField] protected Toggle m_operationSub;
        [SerializeField] protected UITicker m_amount;
    }
}
