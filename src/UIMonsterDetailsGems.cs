/*
 * Fills the gems tab for one monster. Init rebuilds its skills and sets up to three standard power
 * gems with their costs. It then shows each board skill either as an initialised gem or as a
 * locked slot, depending on the monster's tier. MarkSeen records unlocked board skills as seen
 * using the data stored by the last Init, so Init must run first.
 */
using System;
using Definitions;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;
using MM;

public class UIMonsterDetailsGems : MonoBehaviour
{
    [Header("Monster")]
    public UIMonsterDetailsMonster m_monster;
    [Header("Gems")]
    [SerializeField] private UIMonsterGem[] m_powerGems;
    [SerializeField] private UIMonsterGem[] m_boardSkills;
    [SerializeField] private GameObject[] m_boardSkillLocked;
    [SerializeField] private Text[] m_boardSkillUnlockTier;
    
    UIMonsterDetailsData m_data;

    public void Init(UIMonsterDetailsData data)
    {
        Log.DebugYellow("Init");

        m_data = data;
        m_monster.Init(data);
        
        MonstersDatabase.Instance.ConstructMonsterSkills(data.Monster, true);

        // Init the standard power gems.
        int maxStandardPowerGems = Mathf.Min(data.Monster.Description.StandardPowerGemIdentifiers.Count, 3);
        // Capped at three standard gems; the slot index also selects that gem's cost.
        for (int i = 0; i < maxStandardPowerGems; i++)
        {
            var identifier = data.Monster.Description.StandardPowerGemIdentifiers[i];
            SkillGemCost skillGemCost = MonstersDatabase.Instance.GetSkillGemCost(data.Monster.Description.Identifier);
            int powerGemCost = skillGemCost.GetStandardPowerGemCost(i);
            m_powerGems[i].Init(identifier, String.Empty, data.Monster, powerGemCost);
        }

        // Init the board skills.
        for (int i = 0; i < data.Monster.BoardSkillDefinitions.Count; ++i)
        {
            var boardSkillMonsterDef = data.Monster.BoardSkillDefinitions[i];
            var behaviour = GemDatabaseManager.Database.GetBehaviour(boardSkillMonsterDef.Skill);
            var boardSkillBehaviour = MonstersDatabase.Instance.SkillBehaviours.Find(x => x.Identifier == behaviour.SkillBehaviorIdentifier);
            
            // A board skill unlocks once the monster's tier reaches its TierUnlocked value; the
            // same test decides both the locked overlay and the gem's visibility.
            bool unlocked = data.Monster.Type.Tier >= boardSkillMonsterDef.TierUnlocked;

            m_boardSkillLocked[i].SetActive(!unlocked);
            // The unlock-tier label is cleared for every slot, locked or not.
            m_boardSkillUnlockTier[i].SetText(string.Empty);

            m_boardSkills[i].gameObject.SetActive(unlocked);
            if (unlocked)
            {
                SkillGemCost skillGemCost = MonstersDatabase.Instance.GetSkillGemCost(data.Monster.Description.Identifier);
                
                // Board skill cost is chosen by the unlock tier, not by the slot index.
                int powerGemCost = skillGemCost.GetBoardSkillPowerGemCost(boardSkillMonsterDef.TierUnlocked);
                m_boardSkills[i].Init(boardSkillMonsterDef.GemType, data.Monster, boardSkillBehaviour, powerGemCost);

                // Badge
                bool hovering = false;
                // Non-player monsters never show the new marker.
                if (data.IsPlayerMonster)
                {
                    hovering = !Badges.HasSeen(data.Monster, boardSkillMonsterDef.Identifier);
                }
                m_boardSkills[i].SetNew(hovering);
            }
        }
    }

    public void MarkSeen()
    {
        // Mark the board skills.
        for (int i = 0; i < m_data.Monster.BoardSkillDefinitions.Count; ++i)
        {
            var boardSkillMonsterDef = m_data.Monster.BoardSkillDefinitions[i];
            // Locked board skills are skipped, so they stay unseen until the monster's tier
            // unlocks them.
            bool unlocked = m_data.Monster.Type.Tier >= boardSkillMonsterDef.TierUnlocked;
            if(unlocked)
            {
                Badges.MarkSeen(m_data.Monster, boardSkillMonsterDef.Identifier);
            }
        }
    }
}
