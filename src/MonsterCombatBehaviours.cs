/*
 * Holds a monster's combat status flags and strengths, and raises a per-status event when one
 * changes. Bool flags fire only on a real change, float strengths fire only when they cross
 * between zero and positive, and SpellImmune fires on every set. OnEnable and OnDisable must run
 * in pairs so the death handler is hooked exactly once. On death every status is cleared through
 * its setter, so listeners such as the combat effects receive the off transitions, and any life
 * link is detached.
 */
using UnityEngine;

/// <summary>
/// Plain serializable class, not a MonoBehaviour, so Unity never calls OnEnable and OnDisable here
/// on its own; the owning Monster calls them.
/// </summary>
[System.Serializable]
public class MonsterCombatBehaviours
{
    //--------------------------------------------------------------------------

    public Monster Monster;

    /////////////////////////////////////////////////////////////////////

    // Taunted
    [SerializeField]
    private bool m_taunted            = false;
    /// <summary>
    /// Every event starts with an empty delegate, so the setters can invoke it without a null check
    /// even when nothing is listening.
    /// </summary>
    public event System.Action<Monster, bool> MonsterTaunted = delegate { };

    // Silenced
    [SerializeField]
    private bool m_silenced           = false;
    public event System.Action<Monster, bool> MonsterSilenced = delegate { };

    // Trapped
    [SerializeField]
    private bool m_trapped            = false;
    public event System.Action<Monster, bool> MonsterTrapped = delegate { };

    // Stealthed
    [SerializeField]
    private bool m_stealthed          = false;
    public event System.Action<Monster, bool> MonsterStealthed = delegate { };

    // Enraged
    [SerializeField]
    private bool m_enraged            = false;
    public event System.Action<Monster, bool> MonsterEnraged = delegate { };

    // Shrouded
    [SerializeField]
    private bool m_shrouded           = false;
    public event System.Action<Monster, bool> MonsterShrouded = delegate { };

    // Cleave
    [SerializeField]
    private float m_cleave = 0f;
    public event System.Action<Monster, bool> MonsterCleaving = delegate { };

    // Evading
    [SerializeField]
    private float m_evading = 0f;
    public event System.Action<Monster, bool> MonsterEvading = delegate { };

    [SerializeField]
    private float m_doubleStrike = 0f;
    public event System.Action<Monster, bool> MonsterDoubleStriking = delegate { };

    [SerializeField]
    private bool m_spellImmune        = false;
    public event System.Action<Monster, bool> MonsterSpellImmune = delegate { };

    /////////////////////////////////////////////////////////////////////
    // Runtime Behavioural State Changes


    public void OnEnable()
    {
        // This reads Monster.Health, so Monster must be assigned before the call. Calling it twice
        // without OnDisable subscribes the handler twice.
        Monster.Health.Died += OnMonsterDied;
    }

    public void OnDisable()
    {
        Monster.Health.Died -= OnMonsterDied;
    }

    void OnMonsterDied(Health health)
    {
        // Clearing through the properties rather than the fields raises the off events for any
        // status that was set.
        Taunted = false;
        Silenced = false;
        Trapped = false;
        Stealthed = false;
        Enraged = false;
        Shrouded = false;
        Evading = 0f;
        // SpellImmune raises its event here even when it was already false.
        SpellImmune = false;
        Cleave = 0f;
        DoubleStrike = 0f;

        // Really this function is just to try hide the lack of data on monster death, just want it to fade
        if (m_lifeLink != null)
        {
            DetachLifeLink(m_lifeLink);
        }
    }

    public bool Taunted
    {
        get
        {
            return m_taunted;
        }
        set
        {
            if (m_taunted != value)
            {
                m_taunted = value;
                // The event fires only when the value actually changes, so setting true twice
                // raises one event.
                this.MonsterTaunted(this.Monster, this.Taunted);
            }
        }
    }

    public bool Silenced
    {
        get
        {
            return m_silenced;
        }

        set
        {
            if (m_silenced != value)
            {
                m_silenced = value;
                this.MonsterSilenced(this.Monster, this.Silenced);
            }
        }
    }

    public bool Trapped
    {
        get
        {
            return m_trapped;
        }

        set
        {
            if (m_trapped != value)
            {
                m_trapped = value;
                MonsterTrapped(this.Monster, this.Trapped);
            }
        }
    }

    public bool Stealthed
    {
        get
        {
            return m_stealthed;
        }

        set
        {
            if (m_stealthed != value)
            {
                m_stealthed = value;
                MonsterStealthed(this.Monster, this.Stealthed);
            }
        }
    }

    public bool Enraged
    {
        get
        {
            return m_enraged;
        }

        set
        {
            if (m_enraged != value)
            {
                m_enraged = value;
                MonsterEnraged(this.Monster, this.Enraged);
            }
        }
    }

    public bool Shrouded
    {
        get
        {
            return m_shrouded;
        }

        set
        {
            if (m_shrouded != value)
            {
                m_shrouded = value;
                MonsterShrouded(this.Monster, this.Shrouded);
            }
        }
    }

    public float Evading
    {
        get
        {
            return m_evading;
        }

        set
        {
            // Only a crossing of zero counts: 0 to 0.5 raises true, 0.5 to 0.8 raises nothing, and
            // 0.8 to 0 raises false. A negative value matches neither test, so 0 to -1 raises no
            // event.
            bool flagChanged = (m_evading == 0f && value > 0f) || (m_evading > 0f && value == 0f);

            m_evading = value;

            if (flagChanged == true)
            {
                // The event carries whether the strength is now positive, not the strength itself.
                MonsterEvading(this.Monster, (m_evading > 0f));
            }
        }
    }

    public float Cleave
    {
        get
        {
            return m_cleave;
        }

        set
        {
            // Cleave follows the same zero-crossing rule as Evading. The value is stored before
            // the event, so a listener that reads Cleave sees the new value.
            bool flagChanged = (m_cleave == 0f && value > 0f) || (m_cleave > 0f && value == 0f);

            m_cleave = value;

            if (flagChanged == true)
            {
                MonsterCleaving(this.Monster, (m_cleave > 0f));
            }
        }
    }

    public float DoubleStrike
    {
        get
        {
            return m_doubleStrike;
        }

        set
        {
            bool flagChanged = (m_doubleStrike == 0f && value > 0f) || (m_doubleStrike > 0f && value == 0f);

            m_doubleStrike = value;

            if (flagChanged == true)
            {
                MonsterDoubleStriking(this.Monster, (m_doubleStrike > 0f));
            }
        }
    }

    public bool SpellImmune
    {
        get
        {
            return m_spellImmune;
        }

        set
        {
            // There is no change check here, so every assignment raises MonsterSpellImmune,
            // including one that keeps the same value.
            m_spellImmune = value;
            MonsterSpellImmune(this.Monster, m_spellImmune);
        }
    }

    /// <summary>
    /// The single life link this monster is bound to, or null if there is none.
    /// </summary>
    MonstersLifeLink m_lifeLink = null;

    public void AttachLifeLink(MonstersLifeLink lifeLink)
    {
        // Re-attaching the current link does nothing. Any other link, null included, first
        // detaches the existing one, so passing null simply detaches.
        if(m_lifeLink != lifeLink)
        {
            if(m_lifeLink != null)
            {
                m_lifeLink.Detach();
            }

            m_lifeLink = lifeLink;
        }
    }

    public void DetachLifeLink(MonstersLifeLink lifeLink)
    {
        // Only the current link is detached, and any other is ignored. The field is cleared before
        // Detach, so if Detach calls back in here the match fails and the call returns.
        if(lifeLink == m_lifeLink)
        {
            m_lifeLink = null;
            lifeLink.Detach();
        }
    }

    public MonstersLifeLink LifeLink
    {
        get
        {
            return m_lifeLink;
        }
    }
}
