/*
 * Row component with an index label, a group of unlock buttons and a cleanup button object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIMapNode : MonoBehaviour
    {
        [SerializeField] protected Text m_indexLabel;
        [SerializeField] protected GameObject m_unlockButtons;
        [SerializeField] protected GameObject m_cleanUpButton;
    }
}
