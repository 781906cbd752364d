/*
 * Fills one row of a league list from an AllianceLeagueDefinition and forwards its toggle button's
 * changes to listeners. Populate writes the league number, level cap, bonus percentage and bonus
 * currency icons into localized texts. It sets the toggle and lock icons, then reparents the row
 * into the given slot. Toggle events only reach OnEntryToggled and OnEntryUnToggled while the row
 * is enabled, because OnEnable and OnDisable add and remove the button handlers in pairs.
 */
using System;
using Definitions;
using MelriLor.Core;
using System.Text;
using UnityEngine;

public class AllianceSetLeagueEntry : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_rectTransform;
	[SerializeField]
	private GameObject m_lockedIcon;
	[SerializeField]
	private GameObject m_toggleButtonIcon;
	[SerializeField]
	private UIToggleButton m_toggleButton;
	[SerializeField]
	private LocalizeText m_leagueText;
	[SerializeField]
	private LocalizeText m_levelCapText;
	[SerializeField]
	private LocalizeText m_bonusText;
	[SerializeField]
	private LocalizeSmartText m_extras;

	public Action<AllianceSetLeagueEntry> OnEntryToggled;
	public Action<AllianceSetLeagueEntry> OnEntryUnToggled;

	public int League { get; set; }

	private int m_league;

	public UIToggleButton ToggleButton
	{
		get { return m_toggleButton; }
	}

	public void OnEnable()
	{
		m_toggleButton.OnToggled += OnButtonToggled;
		m_toggleButton.OnUntoggled += OnButtonUnToggled;
	}

	public void OnDisable()
	{
		m_toggleButton.OnToggled -= OnButtonToggled;
		m_toggleButton.OnUntoggled -= OnButtonUnToggled;
	}
	
	public void OnButtonToggled(UIToggleButton button)
	{
		if (OnEntryToggled != null)
		{
			OnEntryToggled(this);
		}
	}
	public void OnButtonUnToggled(UIToggleButton button)
	{
		if (OnEntryUnToggled != null)
		{
			OnEntryUnToggled(this);
		}
	}

	/// <summary>
	/// League is stored before the null check, so a null definition leaves the row with only its
	/// number changed and every text, icon and parent as they were.
	/// </summary>
	public void Populate(AllianceLeagueDefinition league, int leagueNumber, bool startsToggled, bool startLocked, Transform slot)
	{
		League = leagueNumber;

		if (league == null)
		{
			return;
		}

		m_leagueText.Parameters = new object[] { leagueNumber };
		m_leagueText.OnLocalize();

		m_levelCapText.Parameters = new object[] { league.RaidMonsterLevelCap };
		m_levelCapText.OnLocalize();

		// The raw bonus is a fraction, and the cast truncates toward zero: 0.25 shows as "25%" and
		// 0.125 as "12%".
		int bonusInt = (int)(league.LeagueBonusRawArc * 100);

		m_bonusText.Parameters = new object[] { bonusInt + "%" };
		m_bonusText.OnLocalize();

		StringBuilder bonuses = new StringBuilder();

		// The soft icon is followed by a space so that it stays apart from a premium icon. If
		// neither bonus is positive, the string is empty and the extras label is hidden.
		if (league.LeagueBonusSoftCurrency > 0)
			bonuses.Append("<img=soft/>" + " ");

		if (league.LeagueBonusPremium > 0)
			bonuses.Append("<img=premium/>");

		string format = bonuses.ToString();

		if (format != string.Empty)
		{
			m_extras.gameObject.SetActive(true);
			m_extras.Parameters = new object[] { format };
			m_extras.OnLocalize();
		}
		else
		{
			m_extras.gameObject.SetActive(false);
		}

		// A locked row is always shown untoggled, whatever startsToggled says.
		if (startLocked)
		{
			m_toggleButton.Toggled = false;
		}
		else
		{
			m_toggleButton.Toggled = startsToggled;
		}

		m_toggleButtonIcon.SetActive(!startLocked);
		m_lockedIcon.SetActive(startLocked);

		transform.SetParent(slot);

		// SetParent keeps the world position by adjusting the local values. Resetting the offsets,
		// scale, rotation and position afterwards puts the row's edges on its anchors in the new
		// slot instead.
		m_rectTransform.offsetMin = Vector2.zero;
		m_rectTransform.offsetMax = Vector2.zero;
		m_rectTransform.localScale = Vector2.one;
		m_rectTransform.localRotation = Quaternion.identity;
		m_rectTransform.localPosition = Vector2.zero;
	}
}
