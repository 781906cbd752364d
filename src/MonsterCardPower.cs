/*
 * Shows a monster's power in one of two text fields when enabled. An opponent-side monster whose
 * power exceeds the battle's opponent monster uses the elemental text; otherwise, and for every
 * player monster, the normal text is used.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterCardPower : MonoBehaviour
{
    public Monster Monster;
    public Text NormalText;
    public Text ElementalText;

    private void OnEnable()
    {
        UpdateView();
    }

    private void OnDisable()
    {
        
    }

    private void OnStartPickPhase(Player player)
    {
        UpdateView();
    }

    private void UpdateView()
    {
        // Both fields are blanked first so only one shows a number.
        NormalText.text = string.Empty;
        ElementalText.text = string.Empty;

        if (Monster.PlayerType == Player.Type.Opponent)
        {
            if (Monster.MonsterPower > Battle.Instance.OpponentMonster.MonsterPower)
            {
                ElementalText.text = Monster.MonsterPower.ToString();
            }
            else
            {
                NormalText.text = Monster.MonsterPower.ToString();
            }
        }
        else
        {
            NormalText.text = Monster.MonsterPower.ToString();
        }
    }
}
