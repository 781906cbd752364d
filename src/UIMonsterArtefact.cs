/*
 * Monster details panel showing the artefact the monster has equipped, or an empty panel when it
 * has none. Init stores the data and draws the panel. While the panel is enabled, attach, detach
 * and sell events from the player's artefact collection redraw it. The change button becomes a
 * call to action only when nothing is equipped and some unowned artefact fits the monster's level.
 * Pressing it opens UIArtefactChange, positioned at the equipped or best-fitting artefact.
 */
using Definitions;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class UIMonsterArtefact : MonoBehaviour
{
	public UIArtefactChange ArtefactChange;

	public Text            ArtefactName;
	public Text            ArtefactDesc;
	public UIArtefactFrame ArtefactFrame;
	public GameObject      ChangeButton;
	public GameObject      InstallButton;
	public GameObject      PanelSelected;
	public GameObject      PanelEmpty;
	public GameObject      NewObject;
	
	UIMonsterDetailsData   m_data;
	MonsterDefinition      m_monsterDefinition;
	/// <summary>
	/// The button component is fetched on first use and reused after that.
	/// </summary>
	private UberButton m_changeUberButton;

	public void Init(UIMonsterDetailsData data, Element element)
	{
		m_data    = data;
		m_monsterDefinition = data.Monster;

		UpdateSelectedArtefact();
		UpdateBadge();
	}

	void OnEnable()
	{
		Singleton<PlayerState>.Instance.Artefacts.ArtefactAttached += OnServerArtefactAttached;
		Singleton<PlayerState>.Instance.Artefacts.ArtefactDetached += OnServerArtefactDetached;
		Singleton<PlayerState>.Instance.Artefacts.ArtefactSold     += OnServerArtefactSold;
		// Each time the panel is enabled, it clears the ArtefactsInventory ActiveRequest flag.
		Singleton<ArtefactsInventory>.Instance.ActiveRequest = false;
	}

	void OnDisable()
	{
		Singleton<PlayerState>.Instance.Artefacts.ArtefactAttached -= OnServerArtefactAttached;
		Singleton<PlayerState>.Instance.Artefacts.ArtefactDetached -= OnServerArtefactDetached;
		Singleton<PlayerState>.Instance.Artefacts.ArtefactSold     -= OnServerArtefactSold;
	}

	void UpdateSelectedArtefact()
	{
		ArtefactDefinition art = m_monsterDefinition.Artefact;
		bool artDeclared = art != null;

		PanelSelected.SetActive(artDeclared);
		PanelEmpty.SetActive(!artDeclared);
		m_changeUberButton = m_changeUberButton ?? ChangeButton.GetComponent<UberButton>();
		// The button is reset to Normal first, so a call to action from an earlier draw does not
		// linger after something is equipped.
		m_changeUberButton.ButtonState = ButtonType.Normal;

		if (artDeclared)
		{
			ArtefactName.text = Singleton<Localization>.Instance.Translate(art.Identifier);
			ArtefactDesc.text = SkillDescriptionPopulator.GetPassiveDescription(art.PassiveSkillDefinition, m_monsterDefinition, null);
			ArtefactFrame.Init(art);
		}
		else
		{
			for (int i = 0; i < Singleton<PlayerState>.Instance.Artefacts.Count; i++)
			{
				// An artefact qualifies when it has no owner and its LevelRestriction is at most
				// the monster's UncappedLevel. Example: restriction 15 with a level 20 monster
				// qualifies; the loop stops at the first match.
				if (Singleton<PlayerState>.Instance.Artefacts[i].MonsterDefinition == null && Singleton<PlayerState>.Instance.Artefacts[i].Definition.LevelRestriction <= m_monsterDefinition.UncappedLevel)
				{
					m_changeUberButton.ButtonState = ButtonType.CTA;
					break;
				}
			}
		}

		// Activate the Change Artefact button if the user can view the monster artefacts.
		ChangeButton.SetActive(m_data.CanChangeSkills);
	}

	void OnServerArtefactAttached(Artefact a)
	{
		UpdateSelectedArtefact();
	}

	void OnServerArtefactDetached(Artefact a, MonsterDefinition m)
	{
		UpdateSelectedArtefact();
	}

	void OnServerArtefactSold(Artefact a)
	{
		UpdateSelectedArtefact();
	}

	public void UIChange()
	{
		// Passing true makes the popup open at the equipped artefact, or at the first one the
		// monster can use.
		ArtefactChange.Show(m_data, true);
	}

	public void UpdateBadge()
	{
		NewObject.SetActive(HasNew());
	}

	bool HasNew()
	{
		// The badge reflects whether any artefact is new, not just those for this monster.
		return Badges.GetAnyNewArtefacts();
	}
}
