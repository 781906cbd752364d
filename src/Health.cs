/*
 * Tracks hit points between zero and MaxHealth and sends every change through ModifyHealth.
 * ModifyHealth clamps the amount, lets AboutToDie veto a lethal change, then raises HealthChanged
 * and, on reaching zero, Died. The delegates start as no-op handlers, and AboutToDie's default
 * allows death.
 */
using System;
using UnityEngine;

public class Health : MonoBehaviour
{
    private ObfuscatedInt m_health;

    public ObfuscatedInt MaxHealth = 100;
    
    public int CurrentHealth
    {
        get => m_health;
        set => m_health = value;
    }

    public Action<int> HealthChanged = (a) => { return; };
    public Func<Health, int, bool> AboutToDie = (a, b) => { return true; };
    public Action<Health> Died = (a) => { return; };

    public void Damage(float damage)
    {
        ModifyHealth(-damage);
    }

    public void Heal(float heal)
    {
        ModifyHealth(heal);
    }

    public bool Alive
    {
        get { return CurrentHealth > 0; }
    }

    public bool Dead
    {
        get { return CurrentHealth == 0; }
    }

    public float Percentage
    {
        // Float division, so a MaxHealth of zero yields infinity or NaN rather than throwing.
        get { return (float)CurrentHealth / (float)(int)MaxHealth; }
    }
    
    public void Construct(int health, int maxHealth)
    {
        MaxHealth = maxHealth;
        CurrentHealth = health;
    }

    /// <summary>
    /// The float is truncated toward zero, then clamped: with 30 health, Damage(45.7) becomes -45
    /// and is cut to -30; a heal at full health is cut to 0, so nothing fires.
    /// </summary>
    private void ModifyHealth(float health)
    {
        int healthValue = (int)health;

        if (CurrentHealth + healthValue < 0)
        {
            healthValue = -CurrentHealth;
        }
        else if (CurrentHealth + healthValue > (int)MaxHealth)
        {
            healthValue += ((int)MaxHealth - (CurrentHealth + healthValue));
        }

        if (healthValue != 0)
        {
            // Only a change landing exactly on zero asks AboutToDie, passing the unclamped amount;
            // false leaves health untouched.
            if (CurrentHealth == -healthValue)
            {
                if (!AboutToDie(this, (int)health))
                {
                    return;
                }
            }
            
            CurrentHealth += healthValue;
            
            // Listeners receive the requested amount (-45 above), not the clamped change.
            HealthChanged((int)health);

            if (CurrentHealth == 0)
            {
                Died(this);
            }
        }
    }
}
