/*
 * Snapshots a monster's XP, level and health so callers can later ask whether those values have
 * moved. Init takes a snapshot only when a different monster is passed. The change properties
 * compare the stored monster's live values against the snapshot, and the two public Update methods
 * let a caller re-baseline each group after handling a change.
 */
using UnityEngine;

using Definitions;

public class UIMonsterDetailsRefreshCache
{
    MonsterDefinition m_monster = null;
    int m_XP;
    int m_Level;
    int m_HP;

    public int XP { get { return m_XP; } }
    public int level { get { return m_Level; } }
    public int HP { get { return m_HP; } }

    public void Init(MonsterDefinition monster)
    {
        if (m_monster != monster)
        {
            m_monster = monster;
            UpdateCache(monster);
        }
    }

    void UpdateCache(MonsterDefinition monster)
    {
        UpdateLevelXPCache(monster);
        UpdateHPCache(monster);
    }

    public void UpdateHPCache(MonsterDefinition monster)
    {
        m_HP = monster.Health;
    }

    public void UpdateLevelXPCache(MonsterDefinition monster)
    {
        m_XP = monster.Exp;
        m_Level = monster.Subtype.Level;
    }

    public bool XPOrLevelChanged
    {
        get
        {
            // Needs Init to have run first, since m_monster starts null.
            return (m_monster.Exp != XP) || (m_monster.Subtype.Level != level);
        }
    }

    public bool HPChanged
    {
        get
        {
            return m_monster.Health != HP;
        }
    }
}
