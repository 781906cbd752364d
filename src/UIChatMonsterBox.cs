/*
 * Shows a monster shared in chat by its localized name and portrait. Clicking the portrait's
 * information opens the MonsterDetails window with just that monster.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIChatMonsterBox : MonoBehaviour {
    public Text MonsterName; 
    public MonsterPortrait MonsterPortrait;

    public void Init(ChatMonsterMessage message) {
        // Each read of MonsterDefinition builds a new definition, so the name and the portrait use
        // separate instances.
        MonsterName.text = message.MonsterDefinition.LocalizedName;
        MonsterPortrait.Monster = message.MonsterDefinition;
        // Each Init call adds one more subscription to the portrait's event.
        MonsterPortrait.InformationClicked += OnPlayerMonsterInformationClicked;
    }

    private void OnPlayerMonsterInformationClicked(MonsterPortrait portrait) {
        UMonsterDetailsContext context = new UMonsterDetailsContext();
        context.Selected = portrait.Monster;
        // The details context lists only this one monster, which is also the selected one.
        context.Monsters = new List<UIMonsterDetailsData>() {
            new UIMonsterDetailsData(portrait.Monster, false, false, false, false)
        };
        WindowManager.Show("MonsterDetails", context);
    }
}
