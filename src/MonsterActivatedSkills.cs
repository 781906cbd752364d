/*
 * Owns a monster's activated skills and the selected one, turning matched gems into charge for
 * that skill. The constructor subscribes to Health.Died so death drains the selected skill's
 * charge, and Dispose destroys every skill object and removes that subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterActivatedSkills : IDisposable
{
    private Monster m_monster;

    public List<Skills.ActivatedSkill> Skills = new List<Skills.ActivatedSkill>();
    public Skills.ActivatedSkill SelectedSkill { get; set; }
    public static int s_powerChargeAmount = 1;
    public static int s_normalChargeAmount = 1;

    public Action<Monster> SkillCloneChanged = (a) => { return; };

    public MonsterActivatedSkills(Monster monster)
    {
        m_monster = monster;

        m_monster.Health.Died += OnMonsterDied;
    }

    public void Dispose()
    {
        SelectedSkill = null;

        for (int i = 0; i < Skills.Count; ++i)
        {
            UnityEngine.Object.Destroy(Skills[i]);
        }

        Skills.Clear();
        
        m_monster.Health.Died -= OnMonsterDied;

        m_monster = null;
    }
    
    public void Charge(int chargeAmount)
    {
        // Unity's object truth test is false for a null or destroyed skill, so charging is skipped
        // then.
        if (SelectedSkill)
        {
            SelectedSkill.Charge(chargeAmount, new List<Gem>());
        }
    }

    /// <summary>
    /// Only gems of the monster's element count; a power-gem block adds s_powerChargeAmount, any
    /// other s_normalChargeAmount. With both at 1, two matching normal gems and one matching power
    /// gem give 3, and only the matching gems are passed on.
    /// </summary>
    public void Charge(List<Gem> gems)
    {
        List<Gem> chargedGems = new List<Gem>(gems.Count);

        int chargeAmount = 0;

        for (int i = 0; i < gems.Count; ++i)
        {
            Gem gem = gems[i];

            if (gem.Element.Equals(m_monster.Element))
            {
                chargedGems.Add(gem);
                if (gem.Block is Blocks.PowerGem)
                {
                    chargeAmount += s_powerChargeAmount;
                }
                else
                {
                    chargeAmount += s_normalChargeAmount;
                }
            }
        }

        if (SelectedSkill && chargeAmount > 0)
        {
            SelectedSkill.Charge(chargeAmount, chargedGems);
        }
    }

    /// <summary>
    /// A skill whose definition names another in Overrides removes that other skill by Identifier.
    /// Overrides must not be null, since Trim is called on it.
    /// </summary>
    public void CleanUpActiveSkills()
    {
        List<string> toRemove = new List<string>();

        for (int i = 0; i < Skills.Count; ++i)
        {
            Skills.ActivatedSkill skill = Skills[i];
            
            if (!string.IsNullOrEmpty(skill.Definition.Overrides.Trim()))
            {
                toRemove.Add(skill.Definition.Overrides);
            }
        }

        Skills.RemoveAll((Skills.ActivatedSkill skill) => { return toRemove.Contains(skill.Definition.Identifier); });
    }
    
    void OnMonsterDied(Health health)
    {
        if (SelectedSkill)
        {
            SelectedSkill.Discharge(SelectedSkill.CurrentCharge);
        }
    }
}
