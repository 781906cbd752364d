/*
 * A Window that holds references to a waiting screen, two map-node unlock buttons and an array of
 * CheatToolWindow panels.
 */
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class CheatToolManager : Window
    {
        [SerializeField]
        protected GameObject m_waitingScreen;

        [SerializeField]
        protected GameObject m_unlockMapNodesButton;

        [SerializeField]
        protected GameObject m_unlockMapEventNodesButton;

        [SerializeField]
        protected CheatToolWindow[] m_windows;
    }
}
