/*
 * Fills three rarity frames from the player's gacha artefacts. Populate first picks, for each
 * rarity, the owned artefact with the highest LevelRestriction; SetupArtefact then fills each
 * frame with its pick or, if that rarity has none, with the highest-rarity artefact left in a
 * working copy of the list, hiding frames that get nothing. The rarity-to-frame map is built once,
 * on the first Populate.
 */
using System.Collections.Generic;
using Definitions;
using MelriLor.Core;
using UnityEngine;


public class GachaArtefactPoolPopulator : MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UIArtefactFrame m_legendarySlot;
    
    [UnityEngine.SerializeField]
    private UIArtefactFrame m_commonSlot;

    [UnityEngine.SerializeField]
    private UIArtefactFrame m_rareSlot;

    /// <summary>
    /// Filled by InitialiseSlots; SetupArtefact looks frames up here, so only the three mapped
    /// rarities can be set up.
    /// </summary>
    private Dictionary<ArtefactDefinition.ArtefactRarity, UIArtefactFrame> m_artefacts = new Dictionary<ArtefactDefinition.ArtefactRarity, UIArtefactFrame>();

    /// <summary>
    /// Working copy of the player's artefacts; per-rarity picks are taken out of it, and
    /// ChooseNextBestArtefact consumes what remains as fallbacks.
    /// </summary>
    private List<GachaArtefact> m_playerGachaArtefacts = new List<GachaArtefact>();
    
    private bool m_initialised = false;
  
    private void InitialiseSlots()
    {
        if (!m_initialised)
        {
            m_artefacts[ArtefactDefinition.ArtefactRarity.common] = m_commonSlot;
            m_artefacts[ArtefactDefinition.ArtefactRarity.rare] = m_rareSlot;
            m_artefacts[ArtefactDefinition.ArtefactRarity.legendary] = m_legendarySlot;

            m_initialised = true;
        }
    }
    
    public void Populate()
    {
        InitialiseSlots();

        // A fresh copy each call, so leftovers used as fallbacks last time are available again.
        m_playerGachaArtefacts = new List<GachaArtefact>(PlayerState.Instance.Gacha.Artefacts);

        // Canvas only includes artefacts the player has access to
        ArtefactDefinition playerCommonArtefact = null;
        ArtefactDefinition playerRareArtefact = null;
        ArtefactDefinition playerLegendaryArtefact = null;


        for (int i = 0; i < PlayerState.Instance.Gacha.Artefacts.Count; i++)
        {
            ArtefactDefinition def = PlayerState.Instance.Gacha.Artefacts[i].Artefact;
            switch(def.Rarity)
            {
                case ArtefactDefinition.ArtefactRarity.common:
                {
                    // Strictly greater, so among equal LevelRestriction values the earliest wins,
                    // and each artefact that becomes the best so far leaves the copy. With common
                    // artefacts at restriction 5 then 1, the first is picked and removed, while
                    // the second never leads and stays as a fallback candidate.
                    if (playerCommonArtefact == null || def.LevelRestriction > playerCommonArtefact.LevelRestriction)
                    {
                        playerCommonArtefact = def;
                        m_playerGachaArtefacts.Remove(PlayerState.Instance.Gacha.Artefacts[i]);
                    }
                    break;
                }
                case ArtefactDefinition.ArtefactRarity.legendary:
                {
                    if (playerLegendaryArtefact == null  || def.LevelRestriction > playerLegendaryArtefact.LevelRestriction)
                    {
                        playerLegendaryArtefact = def;
                        m_playerGachaArtefacts.Remove(PlayerState.Instance.Gacha.Artefacts[i]);
                    }
                    break;
                }
                case ArtefactDefinition.ArtefactRarity.rare:
                {
                    if (playerRareArtefact == null || def.LevelRestriction > playerRareArtefact.LevelRestriction)
                    {
                        playerRareArtefact = def;
                        m_playerGachaArtefacts.Remove(PlayerState.Instance.Gacha.Artefacts[i]);
                    }
                    break;
                }
                default:
                    break;
            }
        }

        // Order matters: an empty legendary slot takes the best leftover first, then rare, then
        // common, and each fallback is removed so two frames never get the same leftover entry.
        SetupArtefact(playerLegendaryArtefact, ArtefactDefinition.ArtefactRarity.legendary);
        SetupArtefact(playerRareArtefact, ArtefactDefinition.ArtefactRarity.rare);
        SetupArtefact(playerCommonArtefact, ArtefactDefinition.ArtefactRarity.common);        

    }

    private void SetupArtefact(ArtefactDefinition artefact, ArtefactDefinition.ArtefactRarity rarity)
    {

        // Only the three rarities mapped in InitialiseSlots may be passed; any other key would
        // throw.
        GameObject commonArtefactFrame = m_artefacts[rarity].gameObject;
        if (commonArtefactFrame != null)
        {
            ArtefactDefinition toPopulateArtefact = artefact;

            if (toPopulateArtefact != null)
            {
                m_artefacts[rarity].Init(toPopulateArtefact);
            }
            else
            {
                toPopulateArtefact = ChooseNextBestArtefact();
                if (toPopulateArtefact != null)
                {
                    m_artefacts[rarity].Init(toPopulateArtefact);
                }
            }
            // The frame is shown only when it got its own pick or a fallback.
            commonArtefactFrame.SetActive(toPopulateArtefact != null);
        }
    }

    private ArtefactDefinition ChooseNextBestArtefact()
    {
        ArtefactDefinition newArtefact = null;
        if (m_playerGachaArtefacts.Count > 0)
        {
            // The scan starts at the last entry and walks backwards, replacing only on a strictly
            // higher rarity, so ties keep the later entry; with rarity values [1, 3, 3] it returns
            // and removes index 2.
            int topRateArtefactIndex = m_playerGachaArtefacts.Count - 1;
            newArtefact = m_playerGachaArtefacts[topRateArtefactIndex].Artefact;
            for (int i = m_playerGachaArtefacts.Count - 2; i > -1; i--)
            {
                ArtefactDefinition currArtefact = m_playerGachaArtefacts[i].Artefact;
                if (newArtefact.Rarity < currArtefact.Rarity)
                {
                    newArtefact = currArtefact;
                    topRateArtefactIndex = i;
                }
            }
            m_playerGachaArtefacts.RemoveAt(topRateArtefactIndex);
        }
        // Null when the copy is empty, which leaves the calling frame hidden.
        return newArtefact;
    }
}
