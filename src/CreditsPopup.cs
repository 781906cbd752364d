/*
 * A window shown without arguments; Show does no setup of its own.
 */
using UnityEngine;

public class CreditsPopup : Window, IShowable
{
	public void Show()
	{

	}
}
