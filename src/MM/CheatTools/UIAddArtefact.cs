/*
 * A cheat-tool window with references for an artefact list container, its item prefab, a type
 * dropdown and an add button.
 */
using MelriLor.FenbeLio;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIAddArtefact: CheatToolWindow
    {
        [SerializeField]
        protected Transform m_artefactListContainer;

        [SerializeField]
        protected GameObject m_artefactItemPrefab;

        [SerializeField]
        protected Dropdown m_artefactType;

        [SerializeField]
        protected Button m_addArtefactButton;
    }
}
