/*
 * On enable, fills the battle location name and the active map city's difficulty text, and leaves
 * both texts unchanged when the battle results carry no node.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationNamePopulator : MonoBehaviour {

    [SerializeField]
    private Text m_locationText;
    [SerializeField]
    private Text m_difficultyText;

    void OnEnable()
    {
        var battleResults = BattleResults.Instance;

        if (battleResults.Node != null)
        {
            m_locationText.text = Localization.Instance.Translate(battleResults.Node.Definition.LocalizedName);
            m_difficultyText.text = PlayerState.Instance.ActiveMap.City.Definition.LocalizedDifficultyType;
        }
    }
}
