/*
 * Ties one battle monster's Health and MonsterAttack components to its skills, stats, AI tables
 * and card display. Start fetches the components and forwards Health.Died to the Death event,
 * Construct builds everything from a MonsterDefinition, and the Load coroutine instantiates and
 * populates the card holder. During play, Attack and SpellDamage pass damage to the overkill
 * tracker, then Health, then the effects and card, and OnDestroy frees the skill objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MelriLor.Core;
using System;
using Skills;
using Definitions;


[RequireComponent(typeof(Health))]
[RequireComponent(typeof(MonsterAttack))]
public class Monster : MonoBehaviour
{
    /// <summary>
    /// Events start with no-op handlers so they can be raised without null checks.
    /// </summary>
    public event Action<Monster> Death = (a) => { return; };

    public event Action<Monster> Activated = (a) => { return; };
    public event Action<Monster> Deactivated = (a) => { return; };
    public Health Health;
    public Element Element;
    
    public MonsterCard MonstersCard;

    public MonsterActivatedSkills ActivatedSkills;
    public MonsterBoardSkills BoardSkills;
    public DefensiveSkill DefenseSkill;
    public List<PassiveSkill> PassiveSkills = new List<PassiveSkill>();

    public PassiveSkillDefinition PassiveSkillDefinition;
    public ArtefactDefinition ArtefactDefinition;

    /// <summary>
    /// -1 is a sentinel meaning not yet resolved.
    /// </summary>
    private Player.Type m_playerType = (Player.Type)(-1);
   
    public Player.Type PlayerType
    {
        // Resolved on first read: Human unless Battle.Instance.OpponentMonsters contains this
        // monster, then cached, so later changes to that list are not seen.
        get
        {
            if (m_playerType == (Player.Type)(-1))
            {
                m_playerType = Player.Type.Human;

                if (Battle.Instance.OpponentMonsters.Contains(this))
                {
                    m_playerType = Player.Type.Opponent;
                }
            }
            
            return m_playerType;
        }
    }
    
    public Player.Type OpponentPlayer
    {
        get { return (PlayerType == Player.Type.Human) ? Player.Type.Opponent : Player.Type.Human; }
    }

    private bool m_canBeTargetted;
    
    public Stack<MonsterStats> StatsStack = new Stack<MonsterStats>();

    public bool CanBeTargetted
    {
        get { return m_canBeTargetted; }
        // The card is defocused whenever the monster becomes untargetable, and refocused when it
        // becomes targetable again.
        set
        {
            Defocus(!value);

            m_canBeTargetted = value;
        }
    }

    public MonsterAttack Attacker;

    public Definitions.MonsterDefinition Definition;
    public AI.Difficulty Difficulty;
    public AI.Definition DefinitionBestAttacker;
    public AI.Definition DefinitionBestTarget;
    public AI.DamageValueDefinition DamageValue;
    public AI.ChargeValueDefinition ChargeValue;

    public MonsterStats Stats;
    public MonsterGraphics Graphics;
    public MonsterCombatEffects Effects;
    public MonsterSkills Skills;
    
    private MonsterCardPopulator m_cardPopulator;
    public MonsterCardPopulator Populator { get { return m_cardPopulator; } }
    
    public MonsterCombatBehaviours CombatBehaviours = new MonsterCombatBehaviours();

    /// <summary>
    /// Death is raised only between Start and the first OnDisable, because re-enabling the
    /// component does not run Start again.
    /// </summary>
    private void Start()
    {
        Health = GetComponent<Health>();
        Attacker = GetComponent<MonsterAttack>();
        
        Health.Died += OnDied;
        CombatBehaviours.OnEnable();
    }

    private void OnDisable()
    {
        Health.Died -= OnDied;
    }

    private void OnDied(Health health)
    {
        Death(this);
    }

    /// <summary>
    /// Order matters: ActivatedSkills and BoardSkills exist before ConstructMonsterSkills receives
    /// this monster, overridden skills are removed before SelectActiveSkill picks from the rest,
    /// and BoardSkills is sorted so its cost queries can read the list ends. Returns this for
    /// chaining.
    /// </summary>
    public Monster Construct(MonsterDefinition definition)
    {
        Definition = definition;

        Element = Definition.Element;

        Health.Construct(definition.Health, definition.MaxHealth);

        ActivatedSkills = new MonsterActivatedSkills(this);
        BoardSkills = new MonsterBoardSkills();

        Stats = new MonsterStats(this);

        MonsterFactory.Instance.MonstersData.ConstructMonsterSkills(this);
        ActivatedSkills.CleanUpActiveSkills();

        Graphics.Construct(this);

        BoardSkills.Sort();

        SelectActiveSkill();
        
        ConstructPassiveSkill();
        ConstructArtefact();
        ConstructPassiveSkillBoosts();
        ConstructRaidSkills();

        // The attacker and target tables depend on the class derived from the subtype and on the
        // battle difficulty; the damage and charge tables depend on class only.
        AI.Class aiClass = AI.EnumConverter.GetClass(Definition.Subtype.Subtype);
        Difficulty = BattleContext.Instance.Difficulty;
        DefinitionBestAttacker = AIDatabase.Instance.GetDefinitionBestAttacker(aiClass, Difficulty);
        DefinitionBestTarget = AIDatabase.Instance.GetDefinitionBestTarget(aiClass, Difficulty);
        DamageValue = AIDatabase.Instance.GetDefitionDamageValue(aiClass);
        ChargeValue = AIDatabase.Instance.GetDefitionChargeValue(aiClass);

        return this;
    }


    /// <summary>
    /// Clamps the preference to a valid index: a preference of 5 with three skills selects index 2,
    /// and a negative one selects index 0.
    /// </summary>
    private void SelectActiveSkill()
    {
        int skillPreference = Definition.SkillPreference;

        skillPreference = Mathf.Clamp(skillPreference, 0, ActivatedSkills.Skills.Count - 1);
        
        ActivatedSkills.SelectedSkill = ActivatedSkills.Skills[skillPreference];
    }

    /// <summary>
    /// The artefact's passive skill is added as a runtime ScriptableObject after the best passive
    /// from ConstructPassiveSkill.
    /// </summary>
    private void ConstructArtefact()
    {
        ArtefactDefinition = Definition.Artefact;

        if (ArtefactDefinition != null)
        {
            PassiveSkill skillInstance = (ScriptableObject.CreateInstance(typeof(PassiveSkill))) as PassiveSkill;

            PassiveSkills.Add(skillInstance.Construct(this, ArtefactDefinition.PassiveSkillDefinition));
        }
    }
    
    private void ConstructPassiveSkill()
    {
        PassiveSkillDefinition = null;
        PassiveSkillDefinition = MonstersDatabase.Instance.GetBestPassiveSkill(Definition);

        if (PassiveSkillDefinition != null)
        {
            PassiveSkill skillInstance = (ScriptableObject.CreateInstance(typeof(PassiveSkill))) as PassiveSkill;
            
            PassiveSkills.Add(skillInstance.Construct(this, PassiveSkillDefinition));
        }
    }

    /// <summary>
    /// Boost and raid skills are created the same way but added only when Construct returns
    /// non-null.
    /// </summary>
    private void ConstructPassiveSkillBoosts()
    {
        for (int i = 0; i < Definition.PassiveBoostSkillDefinitions.Count; ++i)
        {
            PassiveSkillDefinition passiveDefintion = Definition.PassiveBoostSkillDefinitions[i];

            PassiveSkill skillInstance = (ScriptableObject.CreateInstance(typeof(PassiveSkill))) as PassiveSkill;
            
            if (skillInstance.Construct(this, passiveDefintion) != null)
            {
                PassiveSkills.Add(skillInstance);
            }
        }
    }

    private void ConstructRaidSkills()
    {
        foreach (PassiveSkillDefinition passiveDefintion in Definition.PassiveRaidSkillDefinitions)
        {
            PassiveSkill skillInstance = (ScriptableObject.CreateInstance(typeof(PassiveSkill))) as PassiveSkill;

            if (skillInstance.Construct(this, passiveDefintion) != null)
            {
                PassiveSkills.Add(skillInstance);
            }
        }
    }

    /// <summary>
    /// ScriptableObjects created at runtime are not freed with the GameObject, so each passive
    /// skill and the defense skill is destroyed here; Dispose also unsubscribes ActivatedSkills
    /// from Health.Died.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < PassiveSkills.Count; ++i)
        {
            Destroy(PassiveSkills[i]);
        }

        PassiveSkills.Clear();

        if (DefenseSkill)
        {
            Destroy(DefenseSkill);
        }

        ActivatedSkills.Dispose();
        ActivatedSkills = null;
        CombatBehaviours.OnDisable();
    }

    public IEnumerator Load()
    {
        yield return Graphics.Load();

        // Portrait when the screen is taller than wide; the flag is kept so OrientationChanged can
        // detect a flip.
        m_orientation = (Screen.width < Screen.height);

        GameObject holder = null;
        
        if (m_orientation)
        {
            holder = Graphics.BattlePortraitHolder;
        }
        else
        {
            holder = Graphics.BattleLandscapeHolder;
        }

        GameObject monsterHolder = Instantiate(holder) as GameObject;
        monsterHolder.name = "Holder";
        // Passing false keeps the prefab's local transform relative to this monster.
        monsterHolder.transform.SetParent(transform, false);

        m_cardPopulator = monsterHolder.GetComponent<MonsterCardPopulator>();
        Effects = monsterHolder.GetComponent<MonsterCombatEffects>();

        // The holder is activated only after population completes.
        yield return m_cardPopulator.Populate(this, Definition.Payload.GetGraphics(Definition).MonsterCard, GetComponent<Animator>());

        m_cardPopulator.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Evading is the fraction removed from incoming damage: Evading 0.25 gives 0.75.
    /// </summary>
    public float EvadingReductionMultiplier
    {
        get
        {
            return 1.0f - CombatBehaviours.Evading;
        }
    }

    /// <summary>
    /// Product of calculated damage, element multiplier against Battle.Instance.OpponentMonster,
    /// armour and critical chance, times ten and rounded: 12 × 1.5 × 4 × 0.1 × 10 gives 72.
    /// Opponent-side monsters always use an element multiplier of 1.
    /// </summary>
    public int MonsterPower
    {
        get
        {
            float attack = Stats.CalculatedDamage;
            float element = Element.Multiplier(Battle.Instance.OpponentMonster.Element);
            
            if (PlayerType == Player.Type.Opponent)
            {
                element = 1.0f;
            }
            
            float armour = Stats.CalculatedArmour;
            float critical = Stats.CalculatedCriticalChance;

            float power = attack * element * armour * critical * 10.0f;

            return Mathf.RoundToInt(power);
        }
    }

    /// <summary>
    /// Advances each passive skill by one turn, in list order.
    /// </summary>
    public void TurnFinished()
    {
        for (int i = 0; i < PassiveSkills.Count; ++i)
        {
            PassiveSkills[i].OnTurnPassed();
        }
    }

    public void BoardMatched()
    {
        MonstersCard.BoardMatched();
    }

    /// <summary>
    /// The event is raised before the card is switched on; Deactivate follows the same order.
    /// </summary>
    public void Activate()
    {
        Activated(this);

        MonstersCard.Activate(true);
    }

    public void Deactivate()
    {
        Deactivated(this);

        MonstersCard.Activate(false);
    }

    public void Defocus(bool defocus)
    {
        MonstersCard.Defocus(defocus);
    }

    /// <summary>
    /// Ignored once health is exactly zero, leaving a dead monster's card state as it is.
    /// </summary>
    public void DisableSkillCast(bool disable)
    {
        if(Health.Dead)
        {
            return;
        }

        MonstersCard.SkillCastDisabled(disable);
    }

    public void Evade(bool evade)
    {
        MonstersCard.Evade(evade);
    }

    public void Shroud(bool shroud)
    {
        MonstersCard.Shroud(shroud);
    }

    /// <summary>
    /// Overkill is computed from the incoming damage before Health applies and clamps it. Combat
    /// effects play only for secondary damage, while the card is told in every case; SpellDamage
    /// always does both.
    /// </summary>
    public void Attack(Monster source, float damage, bool secondaryDamage)
    {
        m_overkill.CalculateOverKill(damage);

        Health.Damage(damage);

        if (secondaryDamage)
        {
            Effects.MonsterAttacked(source, damage);
        }

        MonstersCard.Attacked(source, damage);
    }



    public void SpellDamage(Monster source, float damage)
    {
        m_overkill.CalculateOverKill(damage);

        Health.Damage(damage);

        Effects.MonsterAttacked(source, damage);
        MonstersCard.SpellDamaged(source, damage);
    }

    [SerializeField] private MonsterOverKill m_overkill;

    public float ApplyOverkill()
    {
        return m_overkill.ChargeMonsters();
    }

    /// <summary>
    /// Identity, experience, level, tier and type come from the definition; health comes from the
    /// live Health component.
    /// </summary>
    public MM.Online.ServerMonster ToServerMonster()
    {
        var m = new MM.Online.ServerMonster()
        {
            Id = Definition.Identifier,
            Exp = Definition.Exp,
            Health = Health.CurrentHealth,
            Level = Definition.Subtype.Level,
            Tier = Definition.Type.Tier,
            Type = Definition.Type.Type
        };

        return m;
    }

    bool m_orientation = false;
    /// <summary>
    /// Does nothing unless the orientation flipped. The new holder is populated from the existing
    /// MonstersCard before the old one is destroyed, and unlike in Load this Populate call is not
    /// awaited.
    /// </summary>
    public void OrientationChanged()
    {
        bool orientation = (Screen.width < Screen.height);
        
        if (m_orientation != orientation)
        {
            m_orientation = orientation;

            GameObject holder = null;

            if (m_orientation)
            {
                holder = Graphics.BattlePortraitHolder;
            }
            else
            {
                holder = Graphics.BattleLandscapeHolder;
            }

            GameObject monsterHolder = Instantiate(holder) as GameObject;
            monsterHolder.name = "Holder";
            monsterHolder.transform.SetParent(transform, false);

            GameObject oldHolder = m_cardPopulator.gameObject;

            m_cardPopulator = monsterHolder.GetComponent<MonsterCardPopulator>();
            Effects = monsterHolder.GetComponent<MonsterCombatEffects>();

            m_cardPopulator.gameObject.SetActive(true);

            m_cardPopulator.Populate(MonstersCard, GetComponent<Animator>());

            Destroy(oldHolder);
        }
    }
}
