/*
 * Fills a boss summary panel from the battle's boss monster each time it is enabled: portrait,
 * logo and class art, element tints, tier stars, full health, level and one stat line. The stat
 * line follows the filter data held by the serialized select context, and
 * OnMonsterFilterDataChanged can redraw it. Holding the panel opens the shared monster details
 * window with the boss as its only entry.
 */
using Definitions;
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BossDetailsPopulator : MonoBehaviour
{
    public GameObjectResourceLoader Portrait;
    public GameObjectResourceLoader Logo;
 
    public SpriteResourceLoader Class;

    public Text HealthText;
    public Text LevelText;
    public Text InfoText;

    public List<Image> TintElementImages;
    public List<Image> StarInners;
    public List<Image> StarGlows;
    public List<GameObject> StarContainers;

    [SerializeField]
    private MonsterSelectContext m_context;
    private MonsterDefinition m_bossDefinition;

    [SerializeField]
    private ElementalColouring m_colouring;

    public void OnEnable()
    {
        // The boss is cached here because UpdateStars, OnHold and ApplyDisplayFilter all read
        // m_bossDefinition, so OnEnable must run before any of them.
        m_bossDefinition = Singleton<BattleContext>.Instance.BossMonster;

        m_colouring.CurrentElement = m_bossDefinition.Element.Identifier;

        var graphics = m_bossDefinition.Payload.GetGraphics(m_bossDefinition);

        // Unity's bool test on the loaders skips any resource whose slot is left unassigned in the
        // inspector.
        if (Portrait)
        {
            Portrait.Resource = graphics.SelectPortrait;
        }

        if (Class)
        {
            Class.Resource = graphics.ClassIcon;
        }

        if (Logo)
        {
            Logo.Resource = graphics.MonsterLogo;
        }

        // Only RGB comes from the element colour; each image keeps its own alpha, so faded images
        // stay faded.
        TintImages(StarGlows, m_bossDefinition.Element.Colour);
        TintImages(TintElementImages, m_bossDefinition.Element.Colour);

        UpdateStars();

        if (HealthText)
        {
            // Both numbers are MaxHealth, so the boss always shows full health, e.g. 500 / 500.
            HealthText.text = string.Format("{0} / {1}", m_bossDefinition.MaxHealth, m_bossDefinition.MaxHealth);
        }

        if (LevelText)
        {
            LevelText.text = m_bossDefinition.Subtype.Level.ToString();
        }

        // m_context.FilterData must be non-null here, since ApplyDisplayFilter reads its DisplayBy
        // without a check.
        ApplyDisplayFilter(m_context.FilterData);
    }

    private void TintImages(List<Image> images, Color colour)
    {
        float r = colour.r;
        float g = colour.g;
        float b = colour.b;

        for (int i = 0; i < images.Count; i++)
        {
            Image image = images[i];
            image.color = new Color(r, g, b, image.color.a);
        }
    }

    private void UpdateStars()
    {
        for (int i = 0; i < StarInners.Count; i++)
        {
            Image star = StarInners[i];
            // Star i is shown when i + 1 <= Tier: a Tier 3 boss shows stars 0, 1 and 2 and hides
            // the rest, and Tier 0 hides them all.
            bool active = i + 1 <= m_bossDefinition.Type.Tier;
            star.gameObject.SetActive(active);
        }

        for (int i = 0; i < StarGlows.Count; i++)
        {
            Image star = StarGlows[i];
            bool active = i + 1 <= m_bossDefinition.Type.Tier;
            star.gameObject.SetActive(active);
        }

        for (int i = 0; i < StarContainers.Count; i++)
        {
            var starCon = StarContainers[i];
            bool active = i + 1 <= m_bossDefinition.Type.Tier;
            starCon.SetActive(active);
        }
    }

    public void OnHold()
    {
        UMonsterDetailsContext ctx = new UMonsterDetailsContext();

        ctx.Selected = m_bossDefinition;
        ctx.Monsters = new List<UIMonsterDetailsData>()
        {
            new UIMonsterDetailsData(m_bossDefinition, false, false, false, false)
        };

        Singleton<WindowFlow>.Instance.Trigger<UMonsterDetailsContext>("MonsterDetails", ctx);
    }

    /// <summary>
    /// Null filter data is ignored, which leaves the current stat line as it is.
    /// </summary>
    private void OnMonsterFilterDataChanged(MonsterFilterData data)
    {
        if(data != null)
        {
            ApplyDisplayFilter(data);
        }
    }

    private void ApplyDisplayFilter(MonsterFilterData data)
    {
        // InfoText must be assigned; any display option not listed here leaves its text unchanged.
        switch (data.DisplayBy)
        {
            case MonsterFilterData.DisplayOptions.Name:
                InfoText.text = m_bossDefinition.LocalizedName;
                break;

            case MonsterFilterData.DisplayOptions.Attack:
                float attack = m_bossDefinition.Type.DamageMultiplier * m_bossDefinition.Subtype.Damage;
                InfoText.text = "<img=damage/>" + LocalizationUtils.FormatNumber(attack, "n0");
                break;

            case MonsterFilterData.DisplayOptions.Defense:
                float armour = m_bossDefinition.Type.ArmourDamageInverseMultiplier * m_bossDefinition.Subtype.Armour;
                InfoText.text = "<img=armour/>" + LocalizationUtils.FormatNumber(armour, "n0");
                break;

            case MonsterFilterData.DisplayOptions.Critical:
                // Critical is scaled to a percentage: a multiplier of 1.5 on a Critical of 0.1
                // gives 15, formatted with "n" and followed by a percent sign.
                float crit = (m_bossDefinition.Type.CriticalChanceMultiplier) * m_bossDefinition.Subtype.Critical * 100f;
                InfoText.text = "<img=critical/>" + LocalizationUtils.FormatNumber(crit, "n") + "%";
                break;
        }
    }
}
