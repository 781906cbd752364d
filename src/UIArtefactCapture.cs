/*
 * Fills a captured-artefact card with the translated name and a passive description built without
 * a monster, and sets up the frame only when one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using Definitions;

public class UIArtefactCapture : MonoBehaviour
{
    [SerializeField] Text m_artefactName;
    [SerializeField] Text m_artefactDesc;
    [SerializeField] UIArtefactFrame m_artefactFrame;


    public void Populate(ArtefactDefinition artefactCapture)
    {
        m_artefactName.text = MelriLor.Core.Singleton<Localization>.Instance.Translate(artefactCapture.Identifier);
        m_artefactDesc.text = SkillDescriptionPopulator.GetPassiveDescription(artefactCapture.PassiveSkillDefinition);

        if (m_artefactFrame != null)
        {
            m_artefactFrame.Init(artefactCapture);
        }
    }
}
