using System.Linq;

using UnityEngine;

/// <summary>
/// The "win" root displays and controls loot from battle, this is only displayed on victory
/// </summary>
public class ArtefactWinRoot : MonoBehaviour
{
	/// <summary>
	/// Event handler for when we click continue
	/// </summary>
	public void UIContinueClicked()
	{
		// Moves the flow on to the "Content" state.
		MelriLor.Core.Singleton<WindowFlow>.Instance.Trigger("Content");
	}
}
