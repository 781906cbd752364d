/*
 * Builds a monster's card view under this object and manages the card's extra pieces. The Populate
 * coroutine retains the card prefab resource, instantiates the card, sizes it to the bounds
 * renderer through Layout and parents it here. It then hands the monster, the animator and a
 * cloned skill bar to the card and to the combat effects, and OnDestroy later releases the
 * resource. The second Populate overload adopts an existing card and loads nothing. Revive objects
 * come from the scene object pool and are held in fields, so at most one of each exists at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterCardPopulator : MonoBehaviour
{
    //--------------------------------------------------------------------------
    // [Pivot] [Bounds] Cards Layout

    [SerializeField]
    Renderer m_bounds;

    // [Pivot] [Bounds] Cards Layout
    //--------------------------------------------------------------------------

    Animator m_animator;
    [SerializeField]
    MonsterCombatEffects m_effects;

    [SerializeField] Transform m_damangeNumberLocator;
    [SerializeField] Transform m_damangeValueLocator;

    public Bounds Bounds { get { return m_bounds.bounds; } }
    public Transform DamageNumberLocator { get { return m_damangeNumberLocator; } }
    public Transform DamageValueLocator { get { return m_damangeValueLocator; } }

    [SerializeField]
    MonsterCardActivatedSkill m_skillBarPrefab;

    // Prefab Instances
    MonsterCard m_card = null;

    // Resources Held
    GameObjectResource m_cardResource;

    // Populated Monster
    Monster m_monster = null;

    [SerializeField]
    GameObject m_reviveButtonPrefab;

    [SerializeField]
    GameObject m_reviveFXPrefab;

    GameObject m_reviveAnimation;
    GameObject m_reviveFX;

    [SerializeField] PrefabResourceObject m_damageNumberPrefab;

    /////////////////////////////////////////////////////////////////////
    // Population

    public IEnumerator Populate(Monster monster, GameObjectResource cardPrefabResource, Animator animator)
    {
        m_monster = monster;

        MonsterCardActivatedSkill skillBar;
        // Instantiate copies the active state, so deactivating the prefab first makes the clone
        // start inactive. The prefab is switched back on straight after, which leaves only the
        // clone inactive.
        m_skillBarPrefab.gameObject.SetActive(false);
        skillBar = Instantiate(m_skillBarPrefab);
        skillBar.transform.SetParent(transform, false);
        m_skillBarPrefab.gameObject.SetActive(true);

        // Store resources for cleanup later:
        m_cardResource = cardPrefabResource;

        m_animator = animator;

        // Load and instantiate the prefab representation:
        yield return m_cardResource.Retain();
        // Instantiate runs only after Retain has finished, so Asset is loaded by then.
        GameObject cardObject = (GameObject)Instantiate(m_cardResource.Asset);

        m_card = cardObject.GetComponent<MonsterCard>();
        // Layout runs before parenting. SetParent with worldPositionStays false keeps the card's
        // local scale, so the size computed here still holds afterwards.
        Layout();

        cardObject.name = "MonsterCardContents";
        
        // Fit Card
        m_card.transform.SetParent(this.transform, false);

        // Rebind runs after the card is parented, so the animator's bindings take in the objects
        // just added beneath it.
        m_animator.Rebind();

        m_effects.Construct(monster);
        m_card.Populate(monster, m_animator, skillBar);

        // MonsterCombatEffects spawns its hit and heal effects under monster.MonstersCard, so this
        // must be set before those calls.
        monster.MonstersCard = m_card;
    }

    public void InstantiateReviveAnimation()
    {
        if (m_reviveAnimation == null)
        {
            // The null check keeps one revive button at a time. It is spawned unparented, attached
            // here with its local values kept, and starts with On set and Inactive cleared.
            m_reviveAnimation = SceneSingleton<ObjectPool>.Instance.Spawn(m_reviveButtonPrefab, null);
            m_reviveAnimation.transform.SetParent(transform, false);

            m_reviveAnimation.GetComponent<Animator>().SetBool("On", true);
            m_reviveAnimation.GetComponent<Animator>().SetBool("Inactive", false);
        }
    }

    public void InstantiateReviveFX()
    {
        if (m_reviveFX == null)
        {
            m_reviveFX = SceneSingleton<ObjectPool>.Instance.Spawn(m_reviveFXPrefab, null);
            m_reviveFX.transform.SetParent(transform, false);
        }
    }

    public void ToggleReviveButton(bool enabled)
    {
        if (m_reviveAnimation != null)
        {
            MM.Log.DebugYellow("ToggleReviveButton " + enabled);
            // Inactive is the inverse of enabled. Nothing happens if no revive button has been
            // spawned.
            m_reviveAnimation.GetComponent<Animator>().SetBool("Inactive", !enabled);
        }
    }

    public void DestroyReviveAnimation()
    {
        if (m_reviveAnimation != null)
        {
            SceneSingleton<ObjectPool>.Instance.Despawn(m_reviveAnimation);
            // Clearing the field lets InstantiateReviveAnimation spawn a fresh button later.
            m_reviveAnimation = null;
        }
    }

    /// <summary>
    /// Populate the specified card and animator (non-prefab).
    /// </summary>
    /// <param name="card">Card.</param>
    /// <param name="animator">Animator.</param>
    public void Populate(MonsterCard card, Animator animator)
    {
        // Unlike the coroutine, this overload leaves m_cardResource untouched, so OnDestroy
        // releases nothing for this card.
        m_card = card;
        m_animator = animator;

        m_card.transform.SetParent(transform, false);

        Layout();

        m_effects.Construct(m_card.Monster);
    }

    public void SetupDamageNumber()
    {
        // m_card must already be set by a Populate call. The DamageNumber check turns repeat calls
        // into no-ops once the card has a damage number.
        if (m_damangeNumberLocator != null && m_card.DamageNumber == null)
        {
            MonsterDamageNumber dmgNum = m_damageNumberPrefab.InstantiateAndGetComponent<MonsterDamageNumber>();
            dmgNum.transform.SetParent(m_damangeNumberLocator, false);
            dmgNum.Initialise(m_card);

            m_card.SetupDamageNumber(dmgNum);
        }
    }

    public void Layout()
    {
        RectTransform rectTransform = m_card.GetComponent<RectTransform>();

        // sizeDelta is the bounds' local scale divided by the card's own scale, so the scaled card
        // matches the bounds. For example, bounds scale (2, 3, 1) with card scale (0.01, 0.01, 1)
        // gives sizeDelta (200, 300), and the Vector2 conversion drops z.
        rectTransform.sizeDelta = Vector3.Scale(m_bounds.transform.localScale,
                new Vector3(1.0f / rectTransform.localScale.x,
                            1.0f / rectTransform.localScale.y,
                            1.0f / rectTransform.localScale.z));
    }

    /////////////////////////////////////////////////////////////////////

    private void OnDestroy()
    {
        // Clean up the card prefab instance, once we're gone:
        if (m_cardResource)
        {
            m_cardResource.Release();
        }
    }

    /// <summary>
    /// One effect is spawned per popped gem, and each plays as a coroutine on this component, so
    /// all of them stop if this object is deactivated or destroyed. An empty list spawns nothing.
    /// </summary>
    public void ShowAttackChargeEffect(List<Gem> poppedGems, SkillChargingEffect prefab)
    {
        foreach (Gem gem in poppedGems)
        {
            SkillChargingEffect effect = Instantiate(prefab);
            StartCoroutine(effect.Play(m_damangeNumberLocator, gem));
        }
    }
}
