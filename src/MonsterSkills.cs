/*
 * Tracks the skill modifications affecting one monster and decides how each new one is applied
 * from its behaviour category. The Triggered, BuffNegative, BuffNeutral and BuffPositive
 * categories each hold one modification at a time, so a new one first removes the previous holder.
 * Action and stat-buff modifications collect in lists. Positive and negative buff changes raise
 * events and spawn a short-lived effect at the monster. Modifications are stripped when the
 * monster dies, gains spell immunity or this component is destroyed; that path goes through
 * RemoveModification, so non-reversible ones are not undone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Skills.Modifications;

public class MonsterSkills : MonoBehaviour
{
    /// <summary>
    /// The monster whose Health and CombatBehaviours events drive automatic removal; OnEnable
    /// dereferences it without a check, so it must be assigned.
    /// </summary>
    [SerializeField]
    Monster m_monster;
    [SerializeField]
    GameObject m_positiveBuffEffectPrefab;
    [SerializeField]
    GameObject m_negativeBuffEffectPrefab;

    public Action<Monster> TriggeredBehaviourChanged = (Monster a) => { };
    public Action<Monster> NegativeBehaviourChanged = (Monster a) => { };
    public Action<Monster> PositiveBehaviourChanged = (Monster a) => { };

    /// <summary>
    /// Each slot holds at most one active modification of its category.
    /// </summary>
    [SerializeField]
    SkillModification m_triggeredBehaviour;
    [SerializeField]
    SkillModification m_negativeBehaviour;
    [SerializeField]
    SkillModification m_neutralBehaviour;
    [SerializeField]
    SkillModification m_positiveBehaviour;

    /// <summary>
    /// Action and stat modifications accumulate here. The same object can be added more than once
    /// when it is applied again, and List.Remove takes out only its first occurrence.
    /// </summary>
    [SerializeField]
    List<SkillModification> m_actionBehaviours = new List<SkillModification>();
    [SerializeField]
    List<SkillModification> m_statBehaviours = new List<SkillModification>();

	public SkillModification PositiveBehaviour
	{
		get { return m_positiveBehaviour; }
	}
	public SkillModification NegativeBehaviour
	{
		get { return m_negativeBehaviour; }
	} 

    /// <summary>
    /// These subscriptions pair with the ones removed in OnDisable, so death or gaining immunity
    /// strips modifications only while this component is enabled.
    /// </summary>
    void OnEnable() 
    { 
        m_monster.Health.Died += OnMonsterDied;
        m_monster.CombatBehaviours.MonsterSpellImmune += OnSpellImmune;
    }

    void OnDisable()
    {
        // Unity's overloaded bool test skips the unsubscribing when the monster object has already
        // been destroyed.
        if (m_monster)
        {
            m_monster.Health.Died -= OnMonsterDied;
            m_monster.CombatBehaviours.MonsterSpellImmune -= OnSpellImmune;
        }
    }

    void OnDestroy()
    {
        RemoveAllModifications();
    }

	/// <summary>
	/// Dispatches on the modification's category. Slot categories go through ApplyReference, which
	/// returns false when the same modification already fills the slot, so re-applying a current
	/// buff raises no event and spawns no effect. Negative and positive stat buffs are recorded and
	/// shown only when ApplyModification reports that Apply ran: the first time, or every time for
	/// CastsPerTurn skills. Action, neutral-stat and other categories are applied without that
	/// check.
	/// </summary>
	public void ApplyModification(SkillModification modification)
    {
        var category = modification.Behaviour.Definition.Category;
        switch (category)
        {
            case SkillBehaviourCategory.Action:
                {
                    modification.ApplyModification();
                    m_actionBehaviours.Add(modification);
                    return;
                }
            case SkillBehaviourCategory.Triggered:
                {
                   ApplyReference(ref m_triggeredBehaviour, modification);     
                   return;
                }
            case SkillBehaviourCategory.BuffNegative:
                {
                    if (ApplyReference(ref m_negativeBehaviour, modification))
                    {
                        NegativeBehaviourChanged(m_monster);
                        LaunchBuffEffect(m_negativeBuffEffectPrefab);
                    }
                    return;
                }
            case SkillBehaviourCategory.BuffNeutral:
                {
                    ApplyReference(ref m_neutralBehaviour, modification);    
                    return;
                }
            case SkillBehaviourCategory.BuffPositive:
                {
                    if (ApplyReference(ref m_positiveBehaviour, modification))
                    {
                        PositiveBehaviourChanged(m_monster);
                        LaunchBuffEffect(m_positiveBuffEffectPrefab);
                    }
                    return;
                }
            case SkillBehaviourCategory.BuffStatNegative:
                {
                    if (modification.ApplyModification())
                    {
                        m_statBehaviours.Add(modification);
                        LaunchBuffEffect(m_negativeBuffEffectPrefab);
                    }
                    return;
                }
            case SkillBehaviourCategory.BuffStatPositive:
                {
                    if (modification.ApplyModification())
                    {
                        m_statBehaviours.Add(modification);
                        LaunchBuffEffect(m_positiveBuffEffectPrefab);
                    }
                    return;
                }
            case SkillBehaviourCategory.BuffStatNeutral:
                {
                    modification.ApplyModification();
                    m_statBehaviours.Add(modification);
                    return;
                }
            default:
                {
                    modification.ApplyModification();
                    return;
                }
        }
	}

	/// <summary>
	/// Undoes a modification and drops it from this monster's tracking. A null modification,
	/// behaviour or definition logs and returns. Non-reversible modifications are left untouched
	/// unless force is true.
	/// </summary>
	public void RemoveModification(SkillModification modification, bool force = false)
    {
        if (modification == null || modification.Behaviour == null || modification.Behaviour.Definition == null)
        {
            MM.Log.Info("null return");
            return;         
        }
        if (!modification.Behaviour.Definition.Reversible && !force)
        {
            MM.Log.Info("Reversible return " + modification.Behaviour.Definition.Identifier);
            return;
        }

        var category = modification.Behaviour.Definition.Category;
        switch (category)
        {
            case SkillBehaviourCategory.Action:
                {
                    m_actionBehaviours.Remove(modification);
                    modification.RemoveModification();
                    return;
                }
            case SkillBehaviourCategory.Triggered:
                {
                    RemoveReference(ref m_triggeredBehaviour, modification);
                    return;
                }
            case SkillBehaviourCategory.BuffNegative:
                {
                    RemoveReference(ref m_negativeBehaviour, modification);
                    // RemoveReference only undoes the modification if it is the slot's occupant,
                    // but this change event fires either way.
                    NegativeBehaviourChanged(m_monster);
                    return;
                }
            case SkillBehaviourCategory.BuffNeutral:
                {
                    RemoveReference(ref m_neutralBehaviour, modification);
                    return;
                }
            case SkillBehaviourCategory.BuffPositive:
                {
                    RemoveReference(ref m_positiveBehaviour, modification);
                    PositiveBehaviourChanged(m_monster);
                    return;
                }
            case SkillBehaviourCategory.BuffStatNegative:
            case SkillBehaviourCategory.BuffStatNeutral:
            case SkillBehaviourCategory.BuffStatPositive:
                {
                    m_statBehaviours.Remove(modification);
                    modification.RemoveModification();
                    return;
                }
            default:
                {
                    modification.RemoveModification();
                    return;
                }
        }
    }

    /// <summary>
    /// Replaces a slot's occupant. Example: the slot holds A and B arrives, so A's
    /// RemoveModification runs and the slot is cleared, then B is applied, stored and true is
    /// returned. If B is already in the slot, nothing happens and false is returned.
    /// </summary>
    bool ApplyReference(ref SkillModification currentModification, SkillModification modification)
    {
        if (currentModification == modification)
        {
            return false;
        }

        MM.Log.Info("ApplyReference: {0}", modification.Behaviour.Definition.Identifier);

        if(currentModification != null)
        {
            currentModification.RemoveModification();
            currentModification = null;
        }
        if (modification != null)
        {
            modification.ApplyModification();
            currentModification = modification;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Acts only when the given modification is the slot's current occupant, so removing a buff
    /// that was already displaced leaves the new occupant alone.
    /// </summary>
    void RemoveReference(ref SkillModification currentModification, SkillModification modification)
    {
        if (currentModification == modification)
        {
            currentModification.RemoveModification();
            currentModification = null;
        }
    }

    /// <summary>
    /// Gaining immunity clears all modifications; losing it changes nothing.
    /// </summary>
    void OnSpellImmune(Monster monster, bool immune)
    {
        if (immune)
        {
            RemoveAllModifications();
        }
    }

    void OnMonsterDied(Health health)
    {
        RemoveAllModifications();
    }

    /// <summary>
    /// Loops over copies because RemoveModification removes entries from the real lists. The Clear
    /// calls afterwards also drop skipped entries, such as non-reversible ones, from tracking
    /// without undoing them.
    /// </summary>
    void RemoveAllModifications()
    {
        var actionBehaviours = new List<SkillModification>(m_actionBehaviours);
        for (int i = 0; i < actionBehaviours.Count; ++i)
        {
            RemoveModification(actionBehaviours[i]);
        }
        m_actionBehaviours.Clear();
        var statBehaviours = new List<SkillModification>(m_statBehaviours);
        for (int i = 0; i < statBehaviours.Count; ++i)
        {
            RemoveModification(statBehaviours[i]);
        }
        m_statBehaviours.Clear();

        // Slot occupants are removed without force, so non-reversible ones stay in their slots.
        if (m_triggeredBehaviour != null)
        {
            RemoveModification(m_triggeredBehaviour);
        }
        if (m_negativeBehaviour != null)
        {
            RemoveModification(m_negativeBehaviour);
        }
        if (m_neutralBehaviour != null)
        {
            RemoveModification(m_neutralBehaviour);
        }
        if (m_positiveBehaviour != null)
        {
            RemoveModification(m_positiveBehaviour);
        }
    }

    void RemoveModification(ref SkillModification modification)
    {
        if (modification != null)
        {
            modification.RemoveModification();
            modification = null;
        }
    }

    /// <summary>
    /// The effect is placed at the monster's position at this moment and is not parented to it,
    /// then destroyed after 3 seconds. A missing prefab skips the effect.
    /// </summary>
    void LaunchBuffEffect(GameObject effectPrefab)
    {
        if (effectPrefab)
        {
            var effect = Instantiate(effectPrefab);
            effect.transform.position = m_monster.transform.position;
            Destroy(effect, 3);
        }
    }
}
