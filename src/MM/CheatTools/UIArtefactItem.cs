/*
 * A list-item component that holds an artefact label and a monster label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIArtefactItem : MonoBehaviour
    {
        [SerializeField]
        protected Text m_artefactLabel;

        [SerializeField]
        protected Text m_monsterLabel;
    }
}
