using UnityEngine;
using UnityEngine.UI;

/*

    display a faction the player can initiate an alliance raid battle for. 
    key count to begin the raid is displayed, if the user can afford to initiate the battle with, the button can be pressed

    this allows them to initiate attacks on various alliances from the alliance hub

     */

public class RaidInitiateButton : MonoBehaviour {

    public Text KeysText;                                   // number of keys required and the users current amount of keys
    public GameObject Interactable;

    private AllianceHubContext m_context;
    private MM.Online.FactionType m_factionType;

    /// <summary>
    /// Shows cost over owned keys, e.g. cost 3 with 5 keys reads "3/5", and enables pressing only
    /// when cost &lt;= keys.
    /// </summary>
    public void Populate(AllianceHubContext context, MM.Online.FactionType factionType, long keys, long cost) {
        m_context = context;
        m_factionType = factionType;

        KeysText.text = string.Format("{0}/{1}", cost, keys);
        Interactable.SetActive(cost <= keys);
    }

    public void OnInitiateAttack() {
        m_context.OnInitiateAttackPressed(m_factionType);
    }
}
