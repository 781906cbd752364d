using UnityEngine;

/// <summary>
/// The monster's battle stats: the definition's values plus the buffs that skills add and take
/// back.
/// </summary>
public class MonsterStats
{
    private Monster m_monster;

    public float DamageBuff;
    public float ArmourBuff;
    public float CriticalBuff;

    public MonsterStats(Monster monster)
    {
        m_monster = monster;
    }

    public float CalculatedDamage
    {
        get { return Mathf.Max(0.0f, m_monster.Definition.Damage + DamageBuff); }
    }

    public float CalculatedArmour
    {
        get { return Mathf.Max(0.0f, m_monster.Definition.Armour + ArmourBuff); }
    }

    public float CalculatedCriticalChance
    {
        get { return Mathf.Clamp01(m_monster.Definition.Critical + CriticalBuff); }
    }
}
