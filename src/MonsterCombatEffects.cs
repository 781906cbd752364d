/*
 * Shows visuals for a monster's combat statuses and for hits, heals, low health and boosts.
 * Construct stores the monster and enables the component, and OnEnable then subscribes to the
 * eight status events on the monster's CombatBehaviours; OnDisable removes those subscriptions.
 * Each handler passes its flag to SpawnOrDestroyEffect, which keeps at most one instance per
 * status. Hit and heal popups come from the scene object pool under the monster's card, so the
 * card must be set on the monster before they are used.
 */
using UnityEngine;

public class MonsterCombatEffects : MonoBehaviour
{
    //--------------------------------------------------------------------------

    Monster m_monster;

    /////////////////////////////////////////////////////////////////////
    // Combat Behaviour Effects Prefabs and Instances

    [SerializeField]
    Effect m_enragedEffectPrefab;

    [SerializeField]
    Effect m_silencedEffectPrefab;

    [SerializeField]
    Effect m_stealthEffectPrefab;

    [SerializeField]
    Effect m_tauntEffectPrefab;

    [SerializeField]
    Effect m_trapEffectPrefab;

    [SerializeField]
    Effect m_spellImmuneEffectPrefab;

    [SerializeField]
    Effect m_cleaveEffectPrefab;

    [SerializeField]
    Effect m_doubleStrikeEffectPrefab;

    [SerializeField]
    MonsterAttackedDamageEffect m_attackedEffect;

    [SerializeField]
    PrefabResourceObject m_bloodVignettePrefab;
    /// <summary>
    /// Fetched from m_bloodVignettePrefab in Construct; MonsterLowHealth spawns pooled copies of
    /// it.
    /// </summary>
    GameObject m_bloodVignette;

    [SerializeField]
    GameObject m_boostEffect;

    /// <summary>
    /// The live instance for each status, or null while that status is off.
    /// </summary>
    Effect m_enragedEffect;     Effect m_silencedEffect;
    Effect m_stealthEffect;     Effect m_tauntEffect;
    Effect m_trapEffect;
    Effect m_spellImmuneEffect;
    Effect m_cleaveEffect;
    Effect m_doubleStrikeEffect;

    public void Construct(Monster monster)
    {
        m_monster = monster;
        // OnEnable reads m_monster, so the monster is stored first. Setting enabled to true runs
        // OnEnable only if the component was disabled; if it was already enabled, nothing is
        // subscribed again.
        this.enabled = true;
        m_bloodVignette = m_bloodVignettePrefab.GetPrefab();
    }

    void OnEnable()
    {
        m_monster.CombatBehaviours.MonsterEnraged += OnMonsterEnraged;
        m_monster.CombatBehaviours.MonsterSilenced += OnMonsterSilenced;
        m_monster.CombatBehaviours.MonsterStealthed += OnMonsterStealthed;
        m_monster.CombatBehaviours.MonsterTaunted += OnMonsterTaunted;
        m_monster.CombatBehaviours.MonsterTrapped += OnMonsterTrapped;
        m_monster.CombatBehaviours.MonsterSpellImmune += OnMonsterSpellImmune;
        m_monster.CombatBehaviours.MonsterCleaving += OnMonsterCleaving;
        m_monster.CombatBehaviours.MonsterDoubleStriking += OnMonsterDoubleStriking;
    }

    void OnDisable()
    {
        // Unsubscribing is skipped when no monster has been constructed.
        if (m_monster)
        {
            m_monster.CombatBehaviours.MonsterEnraged -= OnMonsterEnraged;
            m_monster.CombatBehaviours.MonsterSilenced -= OnMonsterSilenced;
            m_monster.CombatBehaviours.MonsterStealthed -= OnMonsterStealthed;
            m_monster.CombatBehaviours.MonsterTaunted -= OnMonsterTaunted;
            m_monster.CombatBehaviours.MonsterTrapped -= OnMonsterTrapped;
            m_monster.CombatBehaviours.MonsterSpellImmune -= OnMonsterSpellImmune;
            m_monster.CombatBehaviours.MonsterCleaving -= OnMonsterCleaving;
            m_monster.CombatBehaviours.MonsterDoubleStriking -= OnMonsterDoubleStriking;
        }
    }

    /////////////////////////////////////////////////////////////////////

    void SpawnOrDestroyEffect(Effect prefab, ref Effect instance, bool spawn)
    {
        // An effect is spawned only when none exists and stopped only when one does, so a repeated
        // true or false is a no-op. A new instance is parented here with its local values kept and
        // then started. On stop the reference is dropped, so the next true spawns a new instance.
        if (spawn && instance == null)
        {
            instance = Instantiate(prefab);
            instance.transform.SetParent(this.transform, false);
            instance.Start();
        }
        else if (!spawn && instance != null)
        {
            instance.Stop();
            instance = null;
        }
    }

    /////////////////////////////////////////////////////////////////////

    void OnMonsterEnraged(Monster monster, bool enraged)
    {
        SpawnOrDestroyEffect(m_enragedEffectPrefab, ref m_enragedEffect, enraged);
    }

    void OnMonsterSilenced(Monster monster, bool silenced)
    {
        SpawnOrDestroyEffect(m_silencedEffectPrefab, ref m_silencedEffect, silenced);
    }

    void OnMonsterStealthed(Monster monster, bool stealthed)
    {
        SpawnOrDestroyEffect(m_stealthEffectPrefab, ref m_stealthEffect, stealthed);
    }

    void OnMonsterTaunted(Monster monster, bool taunted)
    {
        SpawnOrDestroyEffect(m_tauntEffectPrefab, ref m_tauntEffect, taunted);
    }

    void OnMonsterTrapped(Monster monster, bool trapped)
    {
        SpawnOrDestroyEffect(m_trapEffectPrefab, ref m_trapEffect, trapped);
    }

    void OnMonsterSpellImmune(Monster monster, bool spellImmune)
    {
        SpawnOrDestroyEffect(m_spellImmuneEffectPrefab, ref m_spellImmuneEffect, spellImmune);
    }

    void OnMonsterCleaving(Monster monster, bool cleaving)
    {
        SpawnOrDestroyEffect(m_cleaveEffectPrefab, ref m_cleaveEffect, cleaving);
    }

    void OnMonsterDoubleStriking(Monster monster, bool doubleStriking)
    {
        SpawnOrDestroyEffect(m_doubleStrikeEffectPrefab, ref m_doubleStrikeEffect, doubleStriking);
    }

    /////////////////////////////////////////////////////////////////////

    public void MonsterAttacked(Monster source, float damage)
    {
        // The cast truncates the float damage, so 12.9 becomes 12. The true flag marks damage,
        // whereas MonsterHealed passes false.
        MonsterAttackedDamageEffect attackedEffect = SceneSingleton<ObjectPool>.Instance.SpawnByComponent<MonsterAttackedDamageEffect>(m_attackedEffect, m_monster.MonstersCard.transform);
        attackedEffect.SetDamageValue((int) damage, true);
    }

    public void MonsterHealed(float heal)
    {
        MonsterAttackedDamageEffect healEffect = SceneSingleton<ObjectPool>.Instance.SpawnByComponent<MonsterAttackedDamageEffect>(m_attackedEffect, m_monster.MonstersCard.transform);
        healEffect.SetDamageValue((int)heal, false);
    }

    public GameObject MonsterLowHealth()
    {
        // Returns the spawned vignette so the caller can remove it later.
        return SceneSingleton<ObjectPool>.Instance.Spawn(m_bloodVignette, m_monster.Populator.transform);
    }

    public void MonsterBoosted(Transform locator)
    {
        // A missing boost prefab is skipped. The effect is instantiated directly under the locator
        // rather than taken from the pool.
        if (m_boostEffect == null){ return; }

        GameObject fx = GameObject.Instantiate(m_boostEffect);
        fx.transform.SetParent(locator, false);
    }
}
