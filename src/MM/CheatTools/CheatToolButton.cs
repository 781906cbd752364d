/*
 * A Window that hides itself and deactivates its invisible button on Awake; it also references a
 * cheat-tool window.
 */
using UnityEngine;

namespace MM.CheatTools
{
    public class CheatToolButton: Window
    {        
        [SerializeField]
        private Window m_cheatToolWindow = null;

        [SerializeField]
        private GameObject m_invisibleButton = null;

        void Awake()
        {
            HideWindow();
            m_invisibleButton.SetActive(false);
        }
    }
}
