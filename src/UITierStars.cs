/*
 * Draws a monster's evolution tiers as a row of stars through StarContainer. Init shows one full
 * white star per current tier. If another evolution exists and fewer than seven stars are shown,
 * it adds one more star: fully filled and highlighted when enough shards are held, otherwise
 * partly filled by the shard ratio. SetEvoStarState dims the stars before an index,
 * ResetEvoStarState restores full alpha, and Update forwards each frame to the container.
 */
using Definitions;
using UnityEngine;
using UnityEngine.UI;

public class UITierStars : MonoBehaviour
{
    public int StarTier;
    public StarContainer StarContainer;

    private float m_disabledAlpha = 0.2f;
    private int m_maxEvoTier = 7;

    public void Init(Definitions.MonsterDefinition monsterDefinition)
    {
        gameObject.SetActive(true);
        StarContainer.Stars = monsterDefinition.Type.Tier;
        StarContainer.FilledStars = StarContainer.Stars;
        // Cleared to -1 here and set only when the next evolution has enough shards.
        StarContainer.HighlightedStar = -1;
        for (int i = 0; i < StarContainer.Stars; ++i)
        {
            TintStar(i, Color.white);
            TintGlow(i, monsterDefinition.Element.GlowColour);
            TintStarOutline(i, monsterDefinition.Element.Colour);
        }
        if (monsterDefinition.Evo != null && StarContainer.Stars < m_maxEvoTier)
        {
            StarContainer.Stars++;
            // Zero-based index of the added star, e.g. tier 3 adds a fourth star at index 3.
            int evoTier = StarContainer.Stars - 1;

            // next evo tier filled up or in progress
            if (monsterDefinition.Type.Shards >= monsterDefinition.Evo.ShardCount)
            {
                StarContainer.FilledStars = StarContainer.FilledStars + 1;
                TintStar(evoTier, Color.white);
                TintGlow(evoTier, monsterDefinition.Element.GlowColour);
                StarContainer.HighlightedStar = evoTier;
            }
            else
            {
                // FilledStars becomes fractional here; e.g. tier 3 with 50 of 200 shards gives
                // 3.25.
                StarContainer.FilledStars = StarContainer.FilledStars + (float)monsterDefinition.Type.Shards / (float)monsterDefinition.Evo.ShardCount;
                TintStar(evoTier, monsterDefinition.Element.Colour);
                TintGlow(evoTier, new Color(0.0f, 0.0f, 0.0f, 0.0f));
            }
            TintStarOutline(evoTier, monsterDefinition.Element.Colour);
        }
    }

    public void SetEvoStarState(int idx)
    {
        // Indices past the shown stars or the seven-tier cap leave every alpha unchanged.
        if (idx >= StarContainer.Stars || idx >= m_maxEvoTier)
        {
            return;
        }

        for (int i = 0; i < idx; ++i)
        {
            this.StarContainer.SetStarAlpha(i, m_disabledAlpha);
        }
    }

    public void ResetEvoStarState()
    {
        for (int i = 0; i < StarContainer.Stars; ++i)
        {
            this.StarContainer.SetStarAlpha(i, 1f);
        }
    }

    void TintStarOutline(int idx, Color newColor)
    {
        var r = newColor.r;
        var g = newColor.g;
        var b = newColor.b;
        float a = 1.0f;
        this.StarContainer.SetOuterStarColor(idx, new Color(r, g, b, a));
    }

    void TintStar(int idx, Color newColor)
    {
        var r = newColor.r;
        var g = newColor.g;
        var b = newColor.b;
        float a = 1.0f;
        this.StarContainer.SetInnerStarColor(idx, new Color(r, g, b, a));
    }

    void TintGlow(int idx, Color newColor)
    {
        var r = newColor.r;
        var g = newColor.g;
        var b = newColor.b;
        var a = 1.0f;
    }

    void Update()
    {
        if (this.StarContainer == null)
        {
            return;
        }
        StarContainer.Update();
    }
}
