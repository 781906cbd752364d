/*
 * Refreshes the hub screen each time the window regains focus, after the base window's own focus
 * handling.
 */
using UnityEngine;

public class AllianceHUBWindow : Window
{
	[SerializeField]
	private AllianceHUBScreen m_hubScreen;

	[SerializeField]
	private AllianceHubContext m_hubContext;

	public override void OnFocusGained()
	{
		base.OnFocusGained();
		m_hubScreen.Refresh();
	}
}
