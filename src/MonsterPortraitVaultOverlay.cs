/*
 * Overlay for a portrait whose monster is in a raid. The info button is forwarded to the parent
 * portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterPortraitVaultOverlay : MonoBehaviour
{
    [SerializeField]
    private Text m_textField;
    private MonsterPortrait m_context;

    public void OnEnable()
    {
        // The context is looked up again on every enable. OnInfoClicked needs a parent portrait to
        // be found here.
        m_context = GetComponentInParent<MonsterPortrait>();
    }

    public void OnDisable()
    {

    }

    public void OnInfoClicked()
    {
        m_context.InformationClicked(m_context);
    }

    /// <summary>
    /// A defender gets the text "IN_RAID". Any other monster gets "IN_RAID_ATTACKER".
    /// </summary>
    public void SetState(bool defender)
    {
        if (defender)
        {
            m_textField.SetText("IN_RAID");
        }
        else
        {
            m_textField.SetText("IN_RAID_ATTACKER");
        }
    }
}
