/*
 * Fills one reward card with what a monster unlocks, either an active skill, a passive skill or a
 * power gem. SetMonster stores the monster, looks up its skill entry in the monster database and
 * picks one of the three Populate methods by the entry's type string. Each Populate method
 * switches the skill panel and gem panel on or off, then fills the name, description and icon. The
 * active and passive methods use the stored monster for descriptions and cost, so SetMonster must
 * run first when they are called from outside.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterEvoUnlockable : MonoBehaviour
{
    [SerializeField]
    [Header("Active/Passive Skill")]
    private LocalizeText m_skillType;

    [SerializeField]
    private GameObject m_skillParent;

    [SerializeField]
    private LocalizeText m_skillName;

    [SerializeField]
    private Text m_skillDesc;

    [SerializeField]
    private SpriteResourceLoader m_skillIcon;

    [SerializeField]
    private MonsterSkillLevel m_skillLevelTwo;

    [SerializeField]
    private GameObject m_skillLevelHolder;

    [SerializeField]
    private Text m_skillCostInGems;

    [SerializeField]
    private GameObject m_skillCostParent;


    [SerializeField]
    [Header("PowerGem Skill")]
    private GameObject m_gemParent;

    [SerializeField]
    private LocalizeText m_gemName;

    [SerializeField]
    private Text m_gemDesc;

    [SerializeField]
    private Image m_gemImage;

    [SerializeField]
    private Image m_gemIcon;

    public bool HasUnlockedSkill { get; private set; }

    /// <summary>
    /// Set by SetMonster and read by all three Populate methods for descriptions, charge cost and
    /// element artwork.
    /// </summary>
    private Definitions.MonsterDefinition m_monster;

    public void SetMonster(Definitions.MonsterDefinition definition)
    {
        m_monster = definition;
        var monsterInfo = Definitions.MonstersDatabase.Instance;

        // A monster with no skill entry reports no unlock and leaves every panel as it was.
        var skilInDat = monsterInfo.GetMonsterSkillDefinition(definition);
        if (skilInDat == null)
        {
            HasUnlockedSkill = false;
            return;
        }

        // The type is matched as an exact string. Any value other than the three handled here
        // changes no panel and leaves HasUnlockedSkill unchanged.
        if (skilInDat.SkillType == "ACTIVE")
        {
            var skillDef = monsterInfo.GetActivatedSkill(skilInDat.Skill);
            PopulateActivatedSkillInfo(skillDef);
            HasUnlockedSkill = true;
        }
        else if (skilInDat.SkillType == "PASSIVE")
        {
            var passiveDef = monsterInfo.GetPassiveSkill(skilInDat.Skill);
            PopulatePassiveSkillInfo(passiveDef);
            HasUnlockedSkill = true;
        }
        else if (skilInDat.SkillType == "BOARD")
        {
            PopulateGemInfo(skilInDat);
            HasUnlockedSkill = true;
        }

    }

    public void PopulateActivatedSkillInfo(Definitions.ActivatedSkillDefinition skillDefinition)
    {
        m_skillType.SetKey("ACTIVE_SKILL");
        m_skillType.gameObject.SetActive(true);
        m_skillParent.SetActive(true);
        // Active skills use the skill panel, hide the gem panel and are the only kind that shows a
        // gem cost.
        m_gemParent.SetActive(false);
        m_skillCostParent.SetActive(true);

        m_skillName.SetKey(skillDefinition.LocalizationId);
        m_skillDesc.text = SkillDescriptionPopulator.GetActiveDescription(skillDefinition, m_monster);

        var skillIcon = MonsterFactory.Instance.Icons.TryGetIconSkills(skillDefinition);
        m_skillIcon.Resource = skillIcon;


        m_skillLevelHolder.SetActive(true);
        // The level-two marker appears only when the definition has a non-empty Overrides string.
        m_skillLevelTwo.SetActive(!string.IsNullOrEmpty(skillDefinition.Overrides));



        // The charge cost depends on both the stored monster and the skill identifier, so the same
        // skill can show different costs on different monsters.
        var skillCost = Definitions.MonstersDatabase.Instance.GetSkillChargeCost(m_monster, skillDefinition.Identifier);
        m_skillCostInGems.text = skillCost.ToString();
        
    }

    public void PopulatePassiveSkillInfo(Definitions.PassiveSkillDefinition skillDefinition)
    {
        

        m_skillType.SetKey("PASSIVE_SKILL");
        m_skillType.gameObject.SetActive(true);

        m_skillParent.SetActive(true);
        m_gemParent.SetActive(false);

        // Passive skills have no cost, so the cost row and both level indicators are hidden.
        m_skillCostParent.SetActive(false);

        m_skillName.SetKey(skillDefinition.LocalizationId);
        m_skillDesc.text = SkillDescriptionPopulator.GetPassiveDescription(skillDefinition,m_monster);

        var skillIcon = MonsterFactory.Instance.Icons.TryGetIconSkills(skillDefinition);
        m_skillIcon.Resource = skillIcon;


        m_skillLevelHolder.SetActive(false);
        m_skillLevelTwo.SetActive(false);
    }

    public void PopulateGemInfo(Definitions.MonsterSkillDefinition monsterSkill)
    {
        // Gem skills hide the type label and the skill panel and show only the gem panel.
        m_skillType.gameObject.SetActive(false);
        m_skillParent.SetActive(false);
        m_gemParent.SetActive(true);
        m_skillCostParent.SetActive(false);

        var gemInfo = GemDatabaseManager.Database.GetPowerGemDefinition(monsterSkill.GemType);
        // The gem artwork is chosen by the monster's element, so the same gem type looks different
        // on each element.
        m_gemImage.sprite = gemInfo.GetElementTexture(m_monster.Element);

        var behaviour = GemDatabaseManager.Database.GetBehaviour(monsterSkill.Skill);
        m_gemIcon.sprite = behaviour.SkillIcon;

        // The behaviour's identifier is also used as the localization key for the description.
        var skillBehaviourDef = Definitions.MonstersDatabase.Instance.SkillBehaviours.Find(x => x.Identifier == behaviour.SkillBehaviorIdentifier);

        var vals = SkillDescriptionPopulator.GetBehaviorTypeValues(skillBehaviourDef);

        m_gemDesc.text = CreateDescription(vals, skillBehaviourDef.Identifier);
    }

    private string CreateDescription(float[] values, string localizationID)
    {
        // Each value is formatted with "n0" and passed in order, so value i fills placeholder i of
        // the translated text.
        object[] parameters = new object[values.Length];

        for (int i = 0; i < values.Length; i++)
        {
            parameters[i] = LocalizationUtils.FormatNumber(values[i], "n0");
        }

        string desc = Localization.Instance.TranslateWithParameter(localizationID, parameters);

        return desc;
    }
}
