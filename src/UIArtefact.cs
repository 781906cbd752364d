/*
 * One artefact row in a monster's artefact list. Init fills the fixed texts and price, then
 * Refresh sets the equip toggle, the level requirement, the new badge and the portrait of
 * whichever monster holds the artefact. Toggle changes leave through the Toggled event and sales
 * through Selling; both start with an empty handler, so raising them needs no null check.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using MelriLor.Core;

public class UIArtefact : MonoBehaviour
{
	public Text ArtefactName;
	public Text ArtefactDesc;
	public Toggle Toggle;
	public Text ArtefactEquipText;
	public Text ArtefactLevelRequirement;
	public ButtonSellPopulator ArtefactPrice;
	public UIArtefactFrame ArtefactFrame;
	public GameObjectResourceLoader OtherMonsterEquipped;
	public GameObject NewObject;
    /// <summary>
    /// Set around code that changes Toggle.isOn, so UIToggle ignores the resulting value change
    /// instead of raising Toggled.
    /// </summary>
    bool StopEvents;

	public event Action<Artefact,bool> Toggled = delegate {};
	public event Action<Artefact> Selling = delegate {};


	public Artefact Artefact
	{
		get { return m_artefact; }
	}


    Artefact m_artefact;
	Definitions.MonsterDefinition m_monsterDefinition;
	UIMonsterDetailsData m_data;


	/// <summary>
	/// Needs only the artefact; the rest of the row waits for Init.
	/// </summary>
	public void EarlyInit(Artefact artefact)
	{
		ArtefactFrame.Init(artefact.Definition);
	}

	public void Init(Artefact artefact, UIMonsterDetailsData data)
	{
		m_artefact = artefact;
		m_data = data;
		m_monsterDefinition = data.Monster;

		OtherMonsterEquipped.gameObject.SetActive(false);

		ArtefactName.SetText(artefact.Definition.Identifier);
		ArtefactDesc.text = SkillDescriptionPopulator.GetPassiveDescription(artefact.Definition.PassiveSkillDefinition,m_monsterDefinition);
		ArtefactPrice.Populate(artefact.Definition.SellingCost);

		Refresh();
	}

	public void Refresh()
	{
		// With no monster there is nothing to compare against, so the row stays as it was.
		if (m_data.Monster == null)
		{
			return;
		}

		// Debug mode only checks the toggle when the monster definition names this artefact, and
		// skips the level, badge and avatar handling.
		if (m_data.IsDebug)
		{
			Toggle.isOn = m_monsterDefinition.Artefact.Identifier == m_artefact.Definition.Identifier;
		}
		else
		{
			// True for any holder, including the monster being shown, so its own portrait appears
			// too.
			bool hasOtherMonster = m_artefact.MonsterDefinition != null;
			bool relevantEquip = m_artefact.MonsterDefinition != null && m_artefact.MonsterDefinition.Identifier == m_monsterDefinition.Identifier;
			bool isHightLevelEnough = m_monsterDefinition.UncappedLevel >= m_artefact.Definition.LevelRestriction;


			// Read before MarkArtefactSeen below, so the badge still shows on the refresh that
			// first displays the artefact.
			bool isNew = Badges.ArtefactIsNew(m_artefact);


			ArtefactLevelRequirement.SetText("A_MIN_LEVEL", m_artefact.Definition.LevelRestriction);
			if (isHightLevelEnough)
			{
				Toggle.gameObject.SetActive(true);
				ArtefactLevelRequirement.color = new Color(0.6f, 0.6f, 0.6f);
			}
			else
			{
				Toggle.gameObject.SetActive(false);
				ArtefactLevelRequirement.color = new Color(0.78f, 0.055f, 0.463f);
			}

			if (hasOtherMonster)
			{
				GameObjectResource avatarPortrait = GameManifest.Instance.Monsters.GetMonster(m_artefact.MonsterDefinition).GetGraphics(m_artefact.MonsterDefinition).AvatarPortrait;
				if (avatarPortrait != null)
				{
					OtherMonsterEquipped.Resource = avatarPortrait;
					OtherMonsterEquipped.gameObject.SetActive(true);
				}
				else
				{
					OtherMonsterEquipped.gameObject.SetActive(false);
				}
			}
			else
			{
				OtherMonsterEquipped.gameObject.SetActive(false);
			}

			if (relevantEquip)
			{
				ArtefactEquipText.SetText("A_UNEQUIP");
			}
			else
			{
				ArtefactEquipText.SetText("A_EQUIP");
			}

			NewObject.SetActive(isNew);
			Badges.MarkArtefactSeen(m_artefact);
            StopEvents = true;
			Toggle.isOn = relevantEquip;
            StopEvents = false;
		}
	}


	/// <summary>
	/// While an inventory request is in progress the click is undone without raising Toggled;
	/// StopEvents keeps the undoing assignment from coming back in here.
	/// </summary>
	public void UIToggle(bool value)
	{
		if(StopEvents)
            return;

		if (Singleton<ArtefactsInventory>.Instance.ActiveRequest)
		{
			StopEvents = true;
			Toggle.isOn = !value;
            StopEvents = false;
			return;
		}

		Toggled(m_artefact,value);
	}

	public void UISell()
	{
		Selling(m_artefact);
	}
}
