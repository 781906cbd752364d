/*
 * Fills a power gem display. Both Init overloads look up the gem definition to pick the sprite for
 * the monster's element. They then set the main text either to the cost when in game or to a
 * localized description, and copy the cost into an optional cost label. The first overload builds
 * its description from the skill behaviour's values, the second from a localization id with the
 * cost as parameter.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMonsterGem : MonoBehaviour
{
    public Image GemImage;
    public Text GemText;
    public Image BoardSkillIcon;
    public GameObject New;

    [SerializeField] private Text m_gemCost;

    public void Init(string powerGemId, Definitions.MonsterDefinition monsterDefinition, Definitions.SkillBehaviourDefinition behaviourDefinition, int cost, bool inGame = false)
    {
        PowerGemDefinition powerGemDefinition = GemDatabaseManager.Database.GetPowerGemDefinition(powerGemId);
        this.GemImage.sprite = powerGemDefinition.GetElementTexture(monsterDefinition.Element);

        if (inGame == true)
        {
            this.GemText.text = cost.ToString();
        }
        else
        {
            float[] values = SkillDescriptionPopulator.GetBehaviorTypeValues(behaviourDefinition);
            this.GemText.text = string.Empty;
            this.GemText.text = this.CreateDescription(values, behaviourDefinition.Identifier);
        }
        
        // The cost label may be unassigned on this object.
        if (m_gemCost != null)
        {
            m_gemCost.text = cost.ToString();
        }
    }

    private string CreateDescription(float[] values, string localizationID)
    {
        object[] doubleValues = new object[values.Length];
        for (int i = 0; i < values.Length; ++i)
        {
            // Each value is formatted as a whole number before being passed as a translation
            // parameter.
            doubleValues[i] = LocalizationUtils.FormatNumber(values[i], "n0");
        }

        string translatedValue = MelriLor.Core.Singleton<Localization>.Instance.TranslateWithParameter(localizationID, doubleValues);
        return translatedValue;
    }

    public void Init(string powerGemId, string localizationId,Definitions.MonsterDefinition monsterDefinition, int cost, bool inGame = false)
    {
        PowerGemDefinition powerGemDefinition = GemDatabaseManager.Database.GetPowerGemDefinition(powerGemId);
        this.GemImage.sprite = powerGemDefinition.GetElementTexture(monsterDefinition.Element);

        if (inGame == true)
        {
            this.GemText.text = cost.ToString();
        }
        else
        {
            // A null or empty id leaves whatever text the label already had.
            if(string.IsNullOrEmpty(localizationId) == false)
            {
                this.GemText.SetText(localizationId, cost);
            }
        }

        if (m_gemCost != null)
        {
            m_gemCost.text = cost.ToString();
        }
    }

    public void SetNew(bool isNew)
    {
        New.SetActive(isNew);
    }
}
