/*
 * A cheat-tool window with references for a state list container, its item prefab, a name field
 * and a save button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class GameState : CheatToolWindow
    {
        [SerializeField]
        protected Transform m_stateListContainer;

        [SerializeField]
        protected GameObject m_stateItemPrefab;

        [SerializeField]
        protected InputField m_nameField;

        [SerializeField]
        protected Button m_saveStateButton;
    }
}
