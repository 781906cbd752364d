/*
 * Recolours a captured monster's background from its element. Each of the five graphic groups
 * takes one fixed element colour through ApplyColourNoAlpha, and the particle systems take the
 * particle colour through Apply. The groups are assigned in the inspector. The method keeps no
 * state of its own, so it can be called again for another monster.
 */
using UnityEngine;
using UnityEngine.UI;

public class CapturedMonsterBackground : MonoBehaviour
{
    [SerializeField, Header("Colouring")]
    private Graphic[] m_primaryColouredImages;
    [SerializeField]
    private Graphic[] m_secondaryColouredImages;
    [SerializeField]
    private Graphic[] m_tertiaryColouredImages;
    [SerializeField]
    private Graphic[] m_glowColouredImages;
    [SerializeField]
    private Graphic[] m_brighterColouredImages;

    [SerializeField]
    private ParticleSystem[] m_colouredParticleSystems;

    public void ApplyColours(Definitions.MonsterDefinition definition)
    {
        ElementalSwaps.ApplyColourNoAlpha(m_primaryColouredImages, definition.Element.Colour);
        ElementalSwaps.ApplyColourNoAlpha(m_secondaryColouredImages, definition.Element.SecondaryColour);
        ElementalSwaps.ApplyColourNoAlpha(m_tertiaryColouredImages, definition.Element.TertiaryColour);
        ElementalSwaps.ApplyColourNoAlpha(m_glowColouredImages, definition.Element.GlowColour);
        ElementalSwaps.ApplyColourNoAlpha(m_brighterColouredImages, definition.Element.BrighterColour);
        ElementalSwaps.Apply(m_colouredParticleSystems, definition.Element.ParticleColour);
    }
}
