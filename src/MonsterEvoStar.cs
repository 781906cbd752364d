/*
 * Drives one evolution star through its image fill and the animator flags and triggers that play
 * its states. Init clears the complete and pulse flags and sets the fill. PlayShardsAnim turns a
 * shard gain into a fill that a coroutine moves from the old fraction to the new one. Animation
 * events call OnStarActive, OnStarComplete and Pulse, and the first two pass straight on to public
 * callbacks, so a listener can chain further stars.
 */
using System;
using UnityEngine;
using System.Collections;
using Definitions;
using UnityEngine.UI;

public class MonsterEvoStar : MonoBehaviour
{
    // For controlling game animations
    [SerializeField]
    private int         m_starTier;

    [SerializeField]
    private Animator    m_animator;

    [SerializeField]
    private Image       m_starImage;
    
    // The speed to fill all stars
    [SerializeField]
    private float       m_shardSpeed            = 0.25f;

    public Action<MonsterEvoStar> StarComplete   = delegate { };
    public Action                 StarActive     = delegate { };
    public Action                 StarFillFinished = delegate { };

    public int TierNumber
    {
        get { return m_starTier; }
    }

    public Animator StarAnimator
    {
        get
        {
            // Falls back to this object's Animator when the field was left unset; the result is
            // cached for later calls.
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }

            return m_animator;
        }
    }

    public void Init(bool active, float fill = 1f)
    {
        StarAnimator.SetBool("StarComplete", false);
        StarAnimator.SetBool("StarPulse", false);
        gameObject.SetActive(active);

        if (active)
        {
            // Fill is set only on an active star; a hidden one keeps its previous fill.
            m_starImage.fillAmount = fill;
        }
    }

    public void PlayNewTierAnim()
    {
        StarAnimator.SetBool("StarComplete", true);
        StarAnimator.SetTrigger("StarActive");
    }

    public void PlayShardsAnim(MonsterDefinition monsterDefinition, int shards)
    {
        float shardsForEvolution = monsterDefinition.Evo.ShardCount;
        // With ShardCount 10, Shards 7 and 3 new shards, the bar starts at (7 - 3) / 10 = 0.4 and
        // targets 0.7. Clamping keeps both fractions within 0..1, so shards beyond one evolution
        // still show a full star.
        float barPosition        = Mathf.Clamp((monsterDefinition.Shards - shards) / shardsForEvolution, 0.0f, 1.0f);

        float targetPosition = Mathf.Clamp(monsterDefinition.Shards / shardsForEvolution, 0.0f, 1.0f);

        m_starImage.fillAmount = barPosition;

        StarAnimator.SetTrigger("StarActive");

        // If the fill does not need to move, a star that is already full starts pulsing at once.
        if (barPosition != targetPosition)
        {
            StartCoroutine(StarProgressionCoroutine(targetPosition));
        }
        else if (targetPosition == 1.0f)
        {
            StarAnimator.SetBool("StarPulse", true);
        }
    }

    IEnumerator StarProgressionCoroutine(float target)
    {
        float current   = m_starImage.fillAmount;
        // t starts at the filled ratio and grows by m_shardSpeed per second of frame time. Each
        // step lerps from the current value, so the fill eases toward the target, and the loop
        // ends once t reaches 1 and Lerp returns the target exactly.
        float t         = current / target;

        while (current != target)
        {
            t           += m_shardSpeed * Time.deltaTime;
            current     = Mathf.Lerp(current, target, t);

            m_starImage.fillAmount = current;

            yield return new WaitForFixedUpdate();
        }

        // Only a star filled to exactly 1 is marked complete and left pulsing; StarFillFinished
        // fires in every case.
        if (target == 1.0f)
        {
            StarAnimator.SetBool("StarComplete", true);
            StarAnimator.SetBool("StarPulse", true);
        }

        StarFillFinished();
    }

    public void OnStarActive()
    {
        StarActive();
    }

    public void OnStarComplete()
    {
        // Animation for star complete has finished
        // callback to populator in case we need to turn more stars on
        StarComplete(this);
    }

    // Called by animation after animating last star (so that animation doesn't start running again as soon as it's stopped or returned to the idle state)
    public void Pulse()
    {
        StarAnimator.SetBool("StarPulse", true);
    }
}
