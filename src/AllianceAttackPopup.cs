/*
 * Fills an attack popup with attacker and defender alliance details and passes its button presses
 * on through two public delegates that the owning code assigns. Cancel only deactivates the
 * popup's GameObject.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class AllianceAttackPopup : MonoBehaviour
{
	public System.Action OnAttackPressed;

	public System.Action OnRefreshPressed;

	[Header("Attacker UI")]
	[SerializeField]
	private Text m_attackerName;

	[SerializeField]
	private Text m_attackerlvl;

	[Header("Defender alliance")]
	[SerializeField]
	private Text m_defenderName;

	[SerializeField]
	private Text m_defenderLvl;

	[SerializeField]
	private Text m_defenderVaultMaterial;

	[SerializeField]
	private Text m_defenderMonsterLvl;

	public void Populate(string attackerName, string attackerlvl, string defenderName, string defenderLvl, int vaultCurrency, int monsterLvl)
	{
		m_attackerName.text = attackerName;
		// Levels arrive as preformatted strings and only get the "LVL " prefix, so "12" shows as
		// "LVL 12".
		m_attackerlvl.text = $"LVL {attackerlvl}";
		m_defenderName.text = defenderName;
		m_defenderLvl.text = $"LVL {defenderLvl}";
		m_defenderMonsterLvl.text = $"{monsterLvl}";
		m_defenderVaultMaterial.text = $"{vaultCurrency}";
	}

	public void OnAttackButtonPressed()
	{
		// With no subscriber assigned, pressing the button does nothing.
		if (OnAttackPressed != null)
		{
			OnAttackPressed();
		}
	}

	public void OnRefreshButtonPressed()
	{
		if (OnRefreshPressed != null)
		{
			OnRefreshPressed();
		}
	}

	public void OnCancelButtonPressed()
	{
		// The popup is only hidden, not destroyed, so its delegates and texts stay as they were
		// until the next Populate.
		base.gameObject.SetActive(false);
	}
}
