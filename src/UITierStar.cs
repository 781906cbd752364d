/*
 * Shows one evolution star for a given tier. Stars at or below the monster's tier are full and
 * glowing. The star just past the next evolution's tier fills in proportion to collected shards,
 * and any other star hides itself. Glow and outline are tinted from the element in every case,
 * keeping each image's own alpha.
 */
using System;
using Definitions;
using UnityEngine;
using UnityEngine.UI;

public class UITierStar : MonoBehaviour
{
    public int StarTier;
    public Image Star;
    public Image Glow;
    public Image Outline;

    public void Init(Definitions.MonsterDefinition monsterDefinition)
    {
        gameObject.SetActive(true);

        Glow.gameObject.SetActive(false);
        Star.gameObject.SetActive(false);
        
        if (StarTier <= monsterDefinition.Type.Tier)
        {
            // Fully unlocked
            Glow.gameObject.SetActive(true);
            Star.gameObject.SetActive(true);
            Star.fillAmount = 1.0f;
            Tint(Star, Color.white);
        }
        else if (monsterDefinition.Evo != null && StarTier == monsterDefinition.Evo.Tier + 1)
        {
            // next evo tier should be shown as a locked star
            Star.gameObject.SetActive(true);
            if (monsterDefinition.Type.Shards >= monsterDefinition.Evo.ShardCount)
            {
                Star.fillAmount = 1.0f;
                Tint(Star, Color.white);
                Glow.gameObject.SetActive(true);
            }
            else
            {
                // E.g. 30 of 120 shards fills a quarter of the star, tinted in the element colour
                // instead of white.
                Star.fillAmount = (float)monsterDefinition.Type.Shards / (float)monsterDefinition.Evo.ShardCount;
                Tint(Star, monsterDefinition.Element.Colour);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
        Tint(Glow, monsterDefinition.Element.GlowColour);
        Tint(Outline, monsterDefinition.Element.Colour);
    }

    void Tint(Graphic graphic, Color newColor)
    {
        var r = newColor.r;
        var g = newColor.g;
        var b = newColor.b;
        graphic.color = new Color(r, g, b, graphic.color.a); // setting alpha anew just in case we want them different, though not currently used
    }
}
