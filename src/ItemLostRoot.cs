using System.Linq;

using UnityEngine;

/// <summary>
/// The "item lost" root, displayed when an item was lost in battle
/// </summary>
public class ItemLostRoot : MonoBehaviour
{
	/// <summary>
	/// Handler for close clicked button from this view
	/// </summary>
	public void UICloseClicked()
	{
		// Same "Content" transition as the win screens.
		MelriLor.Core.Singleton<WindowFlow>.Instance.Trigger("Content");
	}
}
