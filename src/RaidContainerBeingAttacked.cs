/*
 * Panel shown while the player's alliance is under raid: it shows the attacking alliance's name,
 * colours the panel with the attacker's faction element and counts down to the time the attack
 * ends. It fills itself on every enable from the raid event context in the player state, and it
 * also exposes its timer to other code.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class RaidContainerBeingAttacked : MonoBehaviour
{
	///--------------------------------------------------------------------------------------------
	#region Properties

	public TextTimer AttackTimer { get { return m_raidTimer; } }

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region UI

	[SerializeField]
	[Header("UI")]
	private ElementalColouring m_element;

	[SerializeField]
	private TextTimer m_raidTimer;

	[SerializeField]
	private Text m_allianceName;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Context

	[SerializeField]
	[Header("Context")]
	private AllianceHubContext m_context;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Unity lifecycle

	private void OnEnable()
	{
		// Refilled on each enable, so the attacker shown always matches the current raid event.
		Populate();
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Methods

	public void Populate()
	{
		// Attacker is used without a null check, so a raid event with an attacker must exist
		// whenever this panel is enabled or Populate is called.
		MM.Online.RaidAttacker attacker = PlayerState.Instance.Alliance.RaidEventContext.Attacker;

		m_allianceName.text = attacker.AttackerName;
		// A faction not listed leaves the element colour from the previous attacker.
		switch (attacker.AttackerFaction)
		{
			case MM.Online.FactionType.Blue:
				m_element.CurrentElement = Element.Type.Water;
				break;
			case MM.Online.FactionType.Dark:
				m_element.CurrentElement = Element.Type.Dark;
				break;
			case MM.Online.FactionType.Green:
				m_element.CurrentElement = Element.Type.Earth;
				break;
			case MM.Online.FactionType.Light:
				m_element.CurrentElement = Element.Type.Light;
				break;
			case MM.Online.FactionType.Red:
				m_element.CurrentElement = Element.Type.Fire;
				break;
		}

		// The timer counts down to the attack end time taken from the raid event.
		m_raidTimer.Expires = attacker.AttackEnds;
	}

	#endregion
	///--------------------------------------------------------------------------------------------
}
