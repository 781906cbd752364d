/*
 * Queues battle messages from monster attacks and from skill activations by either side, and shows
 * them one at a time in a text label. Each handler appends a localized, element-coloured entry to
 * m_messages and calls TriggerQueue, which starts ProcessQueue only if none is running. The
 * coroutine drains the list, holding each message for m_waitTime seconds, then plays an exit
 * trigger and clears m_running so the next event restarts it. OnDisable undoes the subscriptions
 * made in OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class BattleCommunicationScreen : MonoBehaviour
{
    [SerializeField] private Text m_text;
    [SerializeField] private Animator m_animator; 
    [SerializeField] private float m_waitTime = 2.5f;
    [SerializeField] private Battle m_battle;
    [SerializeField] private Player m_player;
    [SerializeField] private Player m_opponent;

    /// <summary>
    /// Non-null only while ProcessQueue is draining; TriggerQueue checks it so that only one drain
    /// runs at a time.
    /// </summary>
    private Coroutine m_running;

    private struct MessageColor
    {
        public string Text;
        public Color Color;
    }

    private List<MessageColor> m_messages = new List<MessageColor>();

    private void OnEnable()
    {
        m_battle.MonsterAttacked += OnMonsterAttacked;
        m_player.ActivatedSkills.SkillActivated += OnSkillActivated;
        m_opponent.ActivatedSkills.SkillActivated += OnSkillActivated;
    }

    private void OnDisable()
    {
        // Unity stops the coroutine when the object is deactivated.
        m_running = null;

        // Unity's bool conversion is false for destroyed objects, so each reference is tested
        // before unsubscribing from it.
        if (m_player)
        {
            m_player.ActivatedSkills.SkillActivated -= OnSkillActivated;
        }

        if (m_opponent)
        {
            m_opponent.ActivatedSkills.SkillActivated -= OnSkillActivated;
        }

        if (m_battle)
        {
            m_battle.MonsterAttacked -= OnMonsterAttacked;
        }
    }

    private void OnMonsterAttacked(Monster source, Monster destination, float damage)
    {
        string sourceLocalizationKey = source.Definition.LocalizedName;

        m_messages.Add(new MessageColor
        {
            Text = Singleton<Localization>.Instance.TranslateWithParameter("COMM_ATTACK", sourceLocalizationKey),
            Color = source.Element.Colour
        });

        TriggerQueue();
    }

    private void TriggerQueue()
    {
        if (m_running == null)
        {
            m_running = StartCoroutine(ProcessQueue());
        }
    }

    private void OnSkillActivated(Skills.ActivatedSkill skill)
    {
        string skillLocalizationKey = skill.Definition.LocalizedName;
        string monsterLocalizationKey = skill.CastingMonster.Definition.LocalizedName;

        m_messages.Add(new MessageColor
        {
            Text = Singleton<Localization>.Instance.TranslateWithParameter("COMM_CAST", monsterLocalizationKey, skillLocalizationKey),
            Color = skill.CastingMonster.Element.Colour
        });

        TriggerQueue();
    }

    private IEnumerator ProcessQueue()
    {
        m_text.gameObject.SetActive(true);
        m_animator.SetTrigger(m_player.PlayerType == Player.Type.Human ? "EnterLeft" : "EnterRight");
        // Messages added during a wait are picked up by this loop, because handlers only append
        // while a drain is running. Example: three skills firing in one frame are shown for 2.5 s
        // each with the default wait, about 7.5 s in total.
        while (m_messages.Count > 0)
        {
            MessageColor message = m_messages[0];
            // Removes the head entry; value equality on the struct matches index 0 first.
            m_messages.Remove(message);

            m_text.text = message.Text;
            m_text.color = message.Color;
            yield return new WaitForSeconds(m_waitTime);
        }

        m_animator.SetTrigger(m_player.PlayerType == Player.Type.Human ? "PlayerExit" : "OpponentExit");
        // Cleared last, so the next event after the exit trigger starts a fresh drain with a new
        // enter animation.
        m_running = null;
    }
}
