using UnityEngine;

/// <summary>
/// Keeps the damage a killing blow dealt beyond the monster's health and hands it to the other
/// side as skill charge.
/// </summary>
public class MonsterOverKill : MonoBehaviour
{
    private Monster m_monster;

    private int m_overkill;

    void Awake()
    {
        m_monster = GetComponent<Monster>();
    }

    public void CalculateOverKill(float damage)
    {
        int health = m_monster.Health.CurrentHealth;

        m_overkill = (health > 0 && (int)damage > health) ? (int)damage - health : 0;
    }

    /// <summary>
    /// Returns the time the charge takes to reach the monsters, 0 when there is nothing to give.
    /// </summary>
    public float ChargeMonsters()
    {
        if (m_overkill <= 0)
        {
            return 0.0f;
        }

        OverKillChargeEffect effect = FindObjectOfType<OverKillChargeEffect>();
        int overkill = m_overkill;
        m_overkill = 0;

        effect.OverKillCharge(m_monster, m_monster.PlayerType, overkill);
        return effect.Commit();
    }
}
