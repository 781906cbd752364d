/*
 * Row component with labels for an item's name and count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIGachaItem : MonoBehaviour
    {
        [SerializeField] protected Text m_itemLabel;
        [SerializeField] protected Text m_countLabel;
    }
}
