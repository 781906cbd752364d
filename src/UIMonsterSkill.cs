/*
 * Displays one skill slot, active or passive, and reports clicks on its select button. Both Init
 * overloads store the owner and the screen data, then call SetView. SetView unlocks the slot,
 * fills the name, description and icon, shows up to level pips and the gem cost, and refreshes the
 * new badge. The badge reflects whether this skill has been seen for this monster, and MarkSeen
 * records that.
 */
using System;
using Definitions;
using UnityEngine;
using UnityEngine.UI;

public class UIMonsterSkill : MonoBehaviour
{
    public GameObject BasePanel;
    public GameObject LockedPanel;
    public Text SkillName;
    public Text SkillDesc;
    public SpriteResourceLoader Icon;
    public Image Check;
    public Button SelectSkillButton;
    public GameObject New;
    public GameObject PipsContainer;
    public GameObject[] SkillPips;
    public Text RequiredGems;

    /// <summary>
    /// Starts with an empty handler, so invoking it never fails when nobody has subscribed.
    /// </summary>
    public event Action<UIMonsterSkill> Selected = (a)=>{};

    UIMonsterDetailsData m_data;
    MonsterDefinition m_owner;
    string m_identifier;

    public void Lock(bool enable)
    {
        BasePanel.SetActive(!enable);
        LockedPanel.SetActive(enable);
    }

    public void Init(MonsterDefinition owner, PassiveSkillDefinition passive, UIMonsterDetailsData data)
    {
        m_owner = owner;
        m_data = data;

        // Passive skills show no pips and a gem cost of zero.
        SetView(passive.Identifier, passive.LocalizationId, 0, 0, null, passive);
    }

    public void Init(MonsterDefinition owner, ActivatedSkillDefinition active, UIMonsterDetailsData data)
    {
        m_owner = owner;
        m_data = data;

        // Active skills show two pips when they have overrides, otherwise one, plus the charge
        // cost from the monsters database.
        SetView(active.Identifier,
            active.LocalizationId,
            active.Overrides.Length > 0 ? 2 : 1,
            MonstersDatabase.Instance.GetSkillChargeCost(owner, active.Identifier),
            active,
            null);
    }

    public void SetSelected(bool value)
    {
        // A selected slot's button is disabled so it can't be picked again, and its check mark
        // shows.
        SelectSkillButton.enabled = !value;
        Check.gameObject.SetActive(value);
    }

    void SetView(string identifier, string localization_id, int level, int requiredGems, ActivatedSkillDefinition active = null, PassiveSkillDefinition passive = null)
    {
        m_identifier = identifier;

        Lock(false);

        SkillName.text = MelriLor.Core.Singleton<Localization>.Instance.Translate(localization_id);

        if(active != null)
        {
            SkillDesc.text = SkillDescriptionPopulator.GetActiveDescription(active, m_owner);
            Icon.Resource = MelriLor.Core.Singleton<MonsterFactory>.Instance.Icons.TryGetIconSkills(active);
        }
        else if (passive != null)
        {
            SkillDesc.text = SkillDescriptionPopulator.GetPassiveDescription(passive, m_owner);
            Icon.Resource = MelriLor.Core.Singleton<MonsterFactory>.Instance.Icons.TryGetIconSkills(passive);
        }

        if(PipsContainer != null)
        {
            PipsContainer.SetActive(level > 0);
        }

        // Pips with an index below level are shown and the rest hidden; null entries are skipped.
        for(int i = 0; i < SkillPips.Length; ++i)
        {
            if (SkillPips[i] != null)
            {
                SkillPips[i].SetActive(i < level);
            }
        }

        if(RequiredGems != null)
        {
            RequiredGems.text = requiredGems.ToString();
        }

        UpdateBadge();
    }

    void UpdateBadge()
    {
        New.SetActive(HasNew());
    }

    public void UISelectSkillButtonClick()
    {
        Selected(this);
    }

    bool HasNew()
    {
        // Slots that were never initialised have no owner and show no badge.
        if(m_owner == null)
        {
            return false;
        }

        if(!m_data.IsPlayerMonster)
        {
            return false;
        }

        return !Badges.HasSeen(m_owner, m_identifier);
    }

    public void MarkSeen()
    {
        // The badge is refreshed before the seen flag is written, so it stays visible until the
        // next refresh.
        UpdateBadge();

        if(m_owner != null && m_data.IsPlayerMonster)
        {
            Badges.MarkSeen(m_owner, m_identifier);
        }
    }
}
