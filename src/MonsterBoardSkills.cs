/*
 * Keeps a monster's board skills ordered by cost, reports the cheapest and dearest power-gem cost,
 * and picks the best gem a given spend affords. Sort must run after adding and before these
 * queries.
 */
using System.Collections.Generic;
using Skills;
using UnityEngine;

public class MonsterBoardSkills
{
    private List<MonsterBoardSkill> m_skills = new List<MonsterBoardSkill>();

    public void Add(MonsterBoardSkill skill)
    {
        if (skill != null)
        {
            m_skills.Add(skill);
        }
    }

    public void Sort()
    {
        m_skills.Sort();
    }

    /// <summary>
    /// Both cost queries throw on an empty list.
    /// </summary>
    public int GetWorstPowerGemCost()
    {
        return m_skills[0].Cost;
    }

    public int GetBestPowerGemCost()
    {
        return m_skills[m_skills.Count - 1].Cost;
    }

    /// <summary>
    /// Scans from the dearest down: with costs 3, 5 and 8, spending 6 returns the cost-5 gem, and
    /// spending 2 returns null.
    /// </summary>
    public BoardGem GetPowerGem(int spent)
    {
        BoardGem powerGem = null;

        for (int i = m_skills.Count - 1; i >= 0; --i)
        {
            MonsterBoardSkill skill = m_skills[i];

            if (skill.Cost <= spent)
            {
                powerGem = skill.Gem;
                break;
            }
        }

        return powerGem;
    }
}
