using UnityEngine;
// This is a window scene so things can be set up in the inspector
public class MonsterSelectWindow : WindowScene
{
	[SerializeField] private SwipePaging m_swipePagingInput;
	/// <summary>
	/// Swipe paging is turned off while another window has focus, so swipes do not page this window
	/// behind it.
	/// </summary>
	public override void OnFocusLost()
	{
		base.OnFocusLost();
		m_swipePagingInput.enabled = false;
	}

	public override void OnFocusGained()
	{
		base.OnFocusGained();
		m_swipePagingInput.enabled = true;
	}
}
