/*
 * Shows a tap hint over a monster's skill during battle when an offensive skill has stayed charged
 * across turns. With hints enabled, it subscribes to the player's skill, turn and attack events.
 * Each used board turn looks for a charged offensive skill and counts consecutive turns with one.
 * At two, after 0.2 seconds, it spawns the tap prefab over that monster's skill. Activating a
 * skill removes the hint and counts it as used, and starting an attack removes it without
 * counting.
 */
using System.Collections;
using System.Collections.Generic;
using Skills;
using UnityEngine;

public class TutorialSkillHintTrigger : MonoBehaviour
{

    [SerializeField]
    private HumanPlayer m_player;
    [SerializeField]
    private Battle m_battle;
    [SerializeField]
    private GameObject m_tutorialRoot;
    [SerializeField]
    private GameObject m_tapPrefab;

    private int m_numberOfTurnsSkillUnused = 0;
    /// <summary>
    /// Counts consecutive turns that end with a charged offensive skill. A turn with none resets
    /// it, and so does skill activation.
    /// </summary>
    private int m_skillsCharged = 0;

    /// <summary>
    /// The hint on screen, or null when none is shown. It is checked so that a second hint is not
    /// spawned.
    /// </summary>
    private GameObject m_tap = null;

    private Monster m_selectedMonster = null;
    void OnEnable ()
    {
        // With hints off, nothing subscribes, so no hint ever appears.
        if (!NUF.SkillHintsEnabled())
            return;
        
        m_player.SkillActivated += ResetCounters;
        m_player.BoardTurnUsed += OnTurnUsed;
        m_player.AttackStarted += OnEndRound;

        ResetCounters();
    }

    private void OnDisable()
    {
        // Removing a handler that was never added does nothing, so this is fine even when OnEnable
        // returned early.
        m_player.SkillActivated -= ResetCounters;
        m_player.BoardTurnUsed -= OnTurnUsed;
        m_player.AttackStarted -= OnEndRound;
    }

    private void OnEndRound(Player obj)
    {
        if (m_tap != null)
            Destroy(m_tap);
    }

    private void ResetCounters()
    {
        if (m_tap != null)
        {
            Destroy(m_tap);
            // A used hint is counted only when one was on screen as the skill was activated.
            Funnel.IncrementSkillHintsUsed();
        }

        m_skillsCharged = 0;
    }
    private bool IsAnOffensiveSkill(ActivatedSkill skill)
    {
        // A skill counts as offensive if any of its behaviours is nuke, cleave or double_strike.
        for (int behaviour = 0; behaviour < skill.Definition.Behaviour.Count; behaviour++)
        {
            var skillBehaviour = skill.Definition.Behaviour[behaviour];

            if((skillBehaviour.SkillType == AI.SkillType.nuke || skillBehaviour.SkillType == AI.SkillType.cleave || skillBehaviour.SkillType == AI.SkillType.double_strike))
            {
                return true;
            }
        }

        return false;
    }

    private Monster SkillsAreCharged()
    {
        // Returns the first monster, in PlayerMonsters order, whose selected skill is charged and
        // offensive, or null if there is none.
        for (int monster = 0; monster < m_battle.PlayerMonsters.Count; monster++)
        {
            var playerMonster = m_battle.PlayerMonsters[monster];

            if(playerMonster.ActivatedSkills.SelectedSkill.Charged && IsAnOffensiveSkill(playerMonster.ActivatedSkills.SelectedSkill))
            {
                return playerMonster;
            }
        }

        return null;
    }

    void OnTurnUsed()
    {
        m_selectedMonster = SkillsAreCharged();

        // Turn 1 with a charged skill gives 1, and turn 2 gives 2, which triggers the hint. A turn
        // without one resets the count to 0.
        if (m_selectedMonster == null)
        {
            m_skillsCharged = 0;
        }else
        {
            m_skillsCharged++;
        }

        if (m_selectedMonster == null)
            return;

        // The hints flag is checked again here, and a hint spawns only when none is already shown.
        if (NUF.SkillHintsEnabled() && m_skillsCharged >= 2 && m_tap == null)
        {
            StartCoroutine(DisplayTip());
        }
    }


    private IEnumerator DisplayTip()
    {
        yield return new WaitForSeconds(0.2f);

        // The hint is created in m_tutorialRoot's local space, and raycasts are disabled so taps
        // pass through it to the UI beneath.
        m_tap = Instantiate(m_tapPrefab, m_tutorialRoot.transform, false);
        m_tap.GetComponent<CanvasGroup>().blocksRaycasts = false;

        RectTransform rTransform = m_tap.GetComponent<RectTransform>();
        Vector2 viewportPointPos = GetTapPosition();

        // Both anchors are set to the same viewport point, which pins the hint at that fraction of
        // its parent. It lines up with the skill when the parent spans the camera view.
        rTransform.anchorMin = viewportPointPos;
        rTransform.anchorMax = viewportPointPos;
        // The hint is then lowered by 95 units in its parent's local space.
        rTransform.localPosition = new Vector3(rTransform.localPosition.x, rTransform.localPosition.y - 95, 0);
    }

    private Vector2 GetTapPosition()
    {
        // With no selected monster, this returns zero, which anchors the hint at the parent's
        // bottom-left corner.
        if (m_selectedMonster == null)
            return Vector3.zero;

        var worldToScreenPoint = m_selectedMonster.MonstersCard.ActivatedSkill.gameObject.transform.position;
        // Viewport x and y run from 0 to 1 across the main camera's view, and the conversion to
        // Vector2 drops depth.
        Vector2 viewportPointPos = Camera.main.WorldToViewportPoint(worldToScreenPoint);

        return viewportPointPos;
    }
    
}
