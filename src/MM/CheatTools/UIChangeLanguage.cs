/*
 * A cheat-tool window that references its manager and a language dropdown, with private lists for
 * language entries and their titles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIChangeLanguage : CheatToolWindow
    {
        [SerializeField]
        protected CheatToolManager m_manager;

        [SerializeField]
        private Dropdown m_languages;

        private List<string> m_languageList;

        private List<string> m_languageTitle;
    }

}
