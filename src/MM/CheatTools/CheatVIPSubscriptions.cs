/*
 * A cheat-tool window that holds one target dropdown reference.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

namespace MM.CheatTools
{
    public class CheatVIPSubscriptions : CheatToolWindow
    {
        [SerializeField]
        protected Dropdown m_targetDropdown;
    }
}
