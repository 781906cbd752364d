/*
 * Popup scene state entered with a monster definition. It runs the inherited scene entry, which
 * loads the scene and registers its windows, then shows the named popup with the monster as
 * context.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "States/ShareScreenshot")]
public class ShareScreenshotStateBehaviour : PopupStateBehaviour, IEnterable<Definitions.MonsterDefinition>
{
	[SerializeField]
	private string m_windowName;

	public IEnumerator Enter(Definitions.MonsterDefinition context)
	{
		yield return base.Enter();
		WindowManager.Instance.ShowPopup(m_windowName, context);
	}
}
