/*
 * A cheat-tool window with references for a gacha list container, its item prefab, an
 * artefact-type dropdown and an add button.
 */
using MelriLor.FenbeLio;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class UIAddArtefactToGacha: CheatToolWindow
    {
        [SerializeField]
        protected Transform m_gachaListContainer;

        [SerializeField]
        protected GameObject m_gachaItemPrefab;

        [SerializeField]
        protected Dropdown m_artefactType;

        [SerializeField]
        protected Button m_addArtefactButton;
    }
}
