/*
 * Fills one perk entry with its name, description, unlock level and icon, taking the perk's target
 * element from the faction of the player's alliance. ShowNextUnlock uses this for the next perk
 * the alliance can unlock, or switches to a coming-soon view at max level. PerkIsNew toggles the
 * entry's new badge.
 */
using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MelriLor.Core;

/// <summary>
/// Unique perk component.
/// </summary>
public class AlliancePerkUnlockPopulator : MonoBehaviour 
{
	[SerializeField] private Text m_nextPerkName;
	[SerializeField] private Text m_nextPerkDescription;
	[SerializeField] private Text m_nextPerkLevel;
	[SerializeField] private GameObject m_moreComingSoonNode;
	[SerializeField] private GameObject m_nextPerkInfoParent;
	[SerializeField] private ElementalColouring m_iconColouringElement;
	[SerializeField] private ElementalColouring m_iconColouringOthers;
	[SerializeField] private SpriteResourceLoader m_icon;
	[SerializeField] private SpriteResourceLoader m_iconGlow;
	[SerializeField] private Text m_iconLevel;
	[SerializeField] private GameObject m_isNew;

	/// <summary>
	/// Fetch the next perk information.
	/// </summary>
	public void ShowNextUnlock()
	{
		AllianceDatabase currentData = (AllianceDatabase)GameManifest.Instance.AllianceDatabase;
		Alliance currentAlliance = Singleton<PlayerState>.Instance.Alliance.Alliance;
		int levelIndex = -1;
		
		Definitions.PerkDefinition nextPerk = currentData.GetNextPerkDefinition(currentAlliance.Level, out levelIndex);

		// At max level the looked-up perk and levelIndex are ignored, and the level text is set to
		// "-".
		if (currentAlliance.AtMaxLevel)
		{
			m_moreComingSoonNode.SetActive(true);
			m_nextPerkInfoParent.SetActive(false);
			m_iconColouringElement.gameObject.SetActive(false);
			m_nextPerkLevel.text = "-";
		}
		else
		{
			m_moreComingSoonNode.SetActive(false);
			m_nextPerkInfoParent.SetActive(true);
			m_iconColouringElement.gameObject.SetActive(true);
			// levelIndex from the database is shown as the level at which the perk unlocks.
			Populate(nextPerk, levelIndex);
		}
	}

	/// <summary>
	/// Populate the UI Perk with the relevant data.
	/// </summary>
	public void Populate(Definitions.PerkDefinition definintion, int levelAwarded)
	{
		// A null definition leaves every field as it was.
		if (definintion != null)
		{
			FactionType currentFaction = Singleton<PlayerState>.Instance.Alliance.Alliance.FactionType;
			Definitions.ElementTarget currentTarget = Definitions.ElementTarget.None;
			// Each of the five factions reads its own target from the definition; any other
			// faction keeps None.
			switch (currentFaction)
			{
				case FactionType.Blue: currentTarget = definintion.BlueAlliance; break;
				case FactionType.Dark: currentTarget = definintion.PurpleAlliance; break;
				case FactionType.Green: currentTarget = definintion.GreenAlliance; break;
				case FactionType.Light: currentTarget = definintion.YellowAlliance; break;
				case FactionType.Red: currentTarget = definintion.RedAlliance; break;
			}

			// The target's enum name, upper-cased, is used as the localization key for the faction
			// name.
			string factionName = Singleton<Localization>.Instance.Translate(currentTarget.ToString().ToUpper());
			
			// Both branches use the key PerkID upper-cased plus "_DESC". Only targeted perks pass
			// the faction name, placed ahead of ValueDesc.
			if (currentTarget == Definitions.ElementTarget.None)
			{
				// If target is None then the faction parameter isn't needed.
				m_nextPerkDescription.text = Singleton<Localization>.Instance.TranslateWithParameter(string.Format("{0}_DESC", definintion.PerkID.ToUpper()), definintion.ValueDesc);
			}
			else
			{
				m_nextPerkDescription.text = Singleton<Localization>.Instance.TranslateWithParameter(string.Format("{0}_DESC", definintion.PerkID.ToUpper()), factionName, definintion.ValueDesc);
			}
			
			m_nextPerkName.text = Singleton<Localization>.Instance.Translate(definintion.PerkID.ToUpper());
			m_nextPerkLevel.text = levelAwarded.ToString();
			
			GenericGraphicsManifest.PerkIcon icon = GameManifest.Instance.GenericGraphicsManifest.GetPerkIcon(definintion.PerkType);

			if (icon != null)
			{
				m_iconGlow.Resource = icon.IconGlow;
				m_icon.Resource = icon.Icon;
			}
			else
			{
				// If no icon is found, the previous sprites stay in place.
				Log.Error("Could not find icon for perk: {0}", definintion.PerkType);
			}

			// None and All colour m_iconColouringOthers with fixed elements, while a specific
			// target colours m_iconColouringElement instead.
			if (currentTarget == Definitions.ElementTarget.None)
			{
				m_iconColouringOthers.CurrentElement = Element.Type.Fire;
			}
			else if (currentTarget == Definitions.ElementTarget.All)
			{
				m_iconColouringOthers.CurrentElement = Element.Type.Water;
			}
			else
			{
				// Maps a target to the Element.Type value one below it, so a target value of 3
				// gives element value 2.
				m_iconColouringElement.CurrentElement = (Element.Type)((int)currentTarget - 1);
			}

			// This is the definition's own level, while m_nextPerkLevel shows the level passed in.
			m_iconLevel.text = definintion.Level.ToString();
		}
	}

	public void PerkIsNew(bool value)
	{
		// Does nothing when no badge object is assigned.
		if (m_isNew != null)
		{
			m_isNew.SetActive(value);
		}
	}
}
