/*
 * Portrait card for a captured monster. Populate stores the definition, then fills the portrait
 * and class icon, element colours, level and experience ring, health text, name and tier stars.
 * UpdateMonsterLevel can be called again later to refresh the level and ring from the stored
 * definition. Clicks and holds are passed to the public Clicked and InformationClicked delegates,
 * with the card itself as the argument.
 */
using Definitions;
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CapturedMonsterPortrait : MonoBehaviour
{
    [SerializeField]
    private Image m_experienceRing;
    public Action<CapturedMonsterPortrait> Clicked;
    public Action<CapturedMonsterPortrait> InformationClicked;

    public GameObjectResourceLoader Portrait;
    public SpriteResourceLoader Class;
    public Slider HealthSlider;
    public Text HealthText;
    public Text LevelText;
    public Text InfoText;

    public List<UITierStar> Stars;

    [SerializeField, Header("Colouring")]
    private Graphic[] m_primaryColouredImages;
    [SerializeField]
    private Graphic[] m_secondaryColouredImages;
    [SerializeField]
    private Graphic[] m_tertiaryColouredImages;
    [SerializeField]
    private Graphic[] m_glowColouredImages;

    private MonsterDefinition m_monsterDefinition;
    private bool m_disabled = false;

    public void Populate(MonsterDefinition definition)
    {
        m_monsterDefinition = definition;

        if (Portrait)
        {
            // Both the portrait and the class icon come from TierGraphics entry 0.
            Portrait.Resource = m_monsterDefinition.Payload.TierGraphics[0].SimplePortrait;
        }

        if (Class)
        {
            Class.Resource = m_monsterDefinition.Payload.TierGraphics[0].ClassIcon;
        }

        ElementalSwaps.ApplyColourNoAlpha(m_primaryColouredImages, m_monsterDefinition.Element.Colour);
        ElementalSwaps.ApplyColourNoAlpha(m_secondaryColouredImages, m_monsterDefinition.Element.SecondaryColour);
        ElementalSwaps.ApplyColourNoAlpha(m_tertiaryColouredImages, m_monsterDefinition.Element.TertiaryColour);
        ElementalSwaps.ApplyColourNoAlpha(m_glowColouredImages, m_monsterDefinition.Element.GlowColour);

        UpdateMonsterLevel();

        if (HealthText)
        {
            // Health is shown as maximum over maximum, e.g. MaxHealth 350 shows "350 / 350".
            HealthText.text = string.Format("{0} / {1}", definition.MaxHealth, definition.MaxHealth);
        }

        InfoText.text = m_monsterDefinition.LocalizedName;
        Stars.ForEach(star => star.Init(definition));
    }

    public void UpdateMonsterLevel()
    {
        // Until Populate has run, the definition is null and nothing is updated.
        if (m_monsterDefinition != null)
        {
            if (LevelText != null)
            {
                LevelText.text = m_monsterDefinition.Subtype.Level.ToString();
            }

            float currentXp = (float)m_monsterDefinition.Exp;
            float requiredXp = (float)MonstersDatabase.Instance.GetLeveling("DEFAULT", m_monsterDefinition.Subtype.Level).XPRequired;

            // A zero requirement would divide by zero, so the ring is emptied and a warning is
            // logged instead.
            if (requiredXp == 0)
            {
                Log.Warning("Invalid Operation: XPRequired must be larger than Zero.");
                m_experienceRing.fillAmount = 0;
            }
            else
            {
                // The fill is current experience over the current level's requirement, clamped to
                // 0..1. For example, 150 of 200 gives 0.75, and 250 of 200 gives 1.
                float fillValue = Mathf.Clamp01(currentXp / requiredXp);
                m_experienceRing.fillAmount = fillValue;
            }
        }
    }

    public void OnClicked()
    {
        // Clicks are ignored while disabled or when no handler is set, whereas holds check only
        // for a handler.
        if (!m_disabled && Clicked != null)
        {
            Clicked.Invoke(this);
        }
    }

    public void OnHeld()
    {
        if (InformationClicked != null)
        {
            InformationClicked.Invoke(this);
        }
    }
}
