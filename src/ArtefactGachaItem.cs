/*
 * Fills one artefact row: the artefact's identifier picks its graphic from the game manifest for
 * the image loader, and the count shows as "x N", so a count of 3 reads "x 3".
 */
using Definitions;
using UnityEngine;

public class ArtefactGachaItem : MonoBehaviour
{
    [SerializeField]
    private GameObjectResourceLoader m_artefactImage;

    [SerializeField]
    private UnityEngine.UI.Text m_artefactName;

    [SerializeField]
    private UnityEngine.UI.Text m_artefactCount;

    public void Populate(ArtefactDefinition artefact, int count)
    {
        GameObjectResource graphic = GameManifest.Instance.Artefacts.GetResourceByIdentifier(artefact.Identifier);

        m_artefactImage.Resource = graphic;
        m_artefactCount.text = "x " + count.ToString();
        m_artefactName.SetText(artefact.Identifier);
    }
}
