/*
 * Shows an alliance stash amount with thousands grouping and a button group whose visibility can
 * be switched from outside. The chosen visibility is stored in a flag and applied again on every
 * enable, so a value set while the object was inactive still takes effect once it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceLabStashContainer : MonoBehaviour
{
	///--------------------------------------------------------------------------------------------
	#region UI

	[SerializeField]
	[Header("UI")]
	private Text m_stashAmount;

	[SerializeField]
	private GameObject m_buttonContainer;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Properties

	private bool m_buttonsShown = true;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Unity lifecycle
	
	void OnEnable()
	{
		Populate();
	}

	private void Populate()
	{
		// The flag is applied again here because SetActive calls made on an inactive hierarchy are
		// not applied again on their own when the object is enabled later.
		m_buttonContainer.SetActive(m_buttonsShown);
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Methods

	public void SetStashAmount(int amount)
	{
		m_stashAmount.text = LocalizationUtils.FormatThousandSeperator(amount);
	}

	public void SetButtonsActive(bool active)
	{
		// The flag is stored before it is applied, so the choice also lasts through a later
		// disable and enable.
		m_buttonsShown = active;
		Populate();
	}

	#endregion
	///--------------------------------------------------------------------------------------------
}
