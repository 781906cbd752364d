/*
 * A cheat-tool window that only declares a ticker and a city text field.
 */
using MM.Online.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
	public class CheatPrestige : CheatToolWindow
	{
		[SerializeField]
		private UITicker m_ticker;

		[SerializeField]
		protected Text m_currentCity;
	}
}
