/*
 * A list-item component that holds one name label reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class CheatSaveItem : MonoBehaviour
    {
        [SerializeField]
        protected Text m_nameLabel;
    }
}
