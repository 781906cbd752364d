/*
 * Number input component with inspector-set minimum, maximum and default values and an input
 * field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UITicker : MonoBehaviour
    {
        [SerializeField] protected int m_minValue;
        [SerializeField] protected int m_maxValue;
        [SerializeField] protected int m_defaultValue;
        [SerializeField] protected InputField m_inputBox;
    }
}
