/*
 * Fills the skills section of a monster details screen and handles choosing which of up to two
 * active skills is preferred. Init resets listeners, builds the skill list through the monsters
 * database and fills the header. It then maps the stored preference onto a slot index of 0 or 1
 * and fills, selects or locks each of the two active slots, the passive slot and the artefact.
 * Selecting a slot either writes the preference directly in debug mode or starts a coroutine that
 * applies it through MonsterSkill.
 */
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MM.Online.Requests;
using UnityEngine;

public class UIMonsterDetailsSkills : MonoBehaviour
{
    public List<UIMonsterSkill> ActiveSkills;
    public UIMonsterSkill PassiveSkill;
    public UIMonsterArtefact Artefact;

    MonsterDefinition m_definition;
    UIMonsterDetailsData m_data;

    [Header("Monster")]
    public UIMonsterDetailsMonster m_monster;

    private int m_selectedIndex = 0;

    public void Init(UIMonsterDetailsData data)
    {
        // Unsubscribes first, so calling Init again on the same component doesn't stack OnSelected
        // handlers.
        RemoveListeners();

        m_data = data;

        m_definition = data.Monster;
        m_monster.Init(m_data);

        MonstersDatabase.Instance.ConstructMonsterSkills(m_definition, false);

        // For opponents or debug data SkillPreference is read as one-based, otherwise as
        // zero-based; e.g. a preference of 2 gives slot 1 here, while in the other branch it is
        // clamped from 2 down to 1.
        if (m_definition.Player == Player.Type.Opponent || data.IsDebug)
        {
            m_selectedIndex = m_definition.SkillPreference - 1;
        }
        else
        {
            m_selectedIndex = m_definition.SkillPreference;
        }
        m_selectedIndex = Mathf.Clamp(m_selectedIndex, 0, 1);

        var drawableSkills = Mathf.Min(m_definition.ActiveSkillDefinitions.Count, 2);
        // With one drawable skill this forces slot 0; with none it becomes -1, so no slot is
        // marked selected.
        m_selectedIndex = Mathf.Min(m_selectedIndex, drawableSkills - 1);

        // Expects ActiveSkills to hold at least two entries; slots past the drawable count are
        // locked.
        for(int i = 0; i < 2; ++i)
        {
            var ui = ActiveSkills[i];

            if (i < drawableSkills)
            {
                var def = m_definition.ActiveSkillDefinitions[i];
                ui.Init(m_definition, def, m_data);
                ui.SetSelected(i == m_selectedIndex);
                ui.Selected += OnSelected;
                // The select button only shows when there are two skills to choose between.
                ui.SelectSkillButton.gameObject.SetActive(drawableSkills > 1);
            }
            else
            {
                ui.Lock(true);
            }
        }
        
        if(m_definition.PassiveSkillDefinitions.Count > 0)
        {
            PassiveSkill.Init(m_definition, m_definition.PassiveSkillDefinitions[0], m_data);
        }
        else
        {
            PassiveSkill.Lock(true);
        }

        Artefact.Init(m_data, m_definition.Element);
    }

    void OnDisable()
    {
        RemoveListeners();
    }

    void RemoveListeners()
    {
        ActiveSkills.ForEach((skill)=>{ skill.Selected -= OnSelected; });
    }

    void OnSelected(UIMonsterSkill skill)
    {
        if (m_data.CanChangeSkills)
        {
            // Clears the old check before marking the clicked slot and recording its index.
            ActiveSkills[m_selectedIndex].SetSelected(false);
            skill.SetSelected(true);
            m_selectedIndex = ActiveSkills.IndexOf(skill);

            if(m_data.IsDebug)
            {
                // Debug data stores the preference one-based, matching how Init reads it back.
                m_definition.SkillPreference = m_selectedIndex + 1;
            }
            else
            {
                StartCoroutine(SetSkillIndex(m_definition, m_selectedIndex));
            }
        }
    }

    IEnumerator SetSkillIndex(MonsterDefinition definition, int index)
    {
        yield return MonsterSkill.ApplySkillPreference(definition, index);
    }

    public void MarkSeen()
    {
        ActiveSkills.ForEach((go)=>go.MarkSeen());
        PassiveSkill.MarkSeen();
    }
}
