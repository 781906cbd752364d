/*
 * Polls the platform cloud save manager every two seconds and, when it reports a pending conflict,
 * raises CloudConflictPopupChange(true), waits for the manager's popup coroutine, then raises it
 * with false so listeners can freeze their UI meanwhile.
 */
using System.Collections;
using UnityEngine;
using MelriLor.Core;


public class CloudConflictChecker : MonoBehaviour
{
	public System.Action<bool> CloudConflictPopupChange = (a) => { };
	private bool m_checkingCloudConflict = false;

	public void StartCloudConflictCheck()
	{
		if (!m_checkingCloudConflict)
		{
			// Started by name so that the by-name StopCoroutine call in StopCloudConflictCheck can
			// end it.
			StartCoroutine("CheckForCloudConflict");
		}
	}

	public void StopCloudConflictCheck()
	{
		StopCoroutine("CheckForCloudConflict");
		m_checkingCloudConflict = false;
	}

	private IEnumerator CheckForCloudConflict()
	{
		m_checkingCloudConflict = true;
		while (true)
		{
			yield return new WaitForSeconds(2f);
			CloudSaveManager manager = PlatformServices.Instance.CloudSaveManager;
			if (manager != null)
			{
				if (manager.ShouldShowConflictPopup)
				{
					CloudSaveManager.Log("Conflict detected, showing popup");
					CloudConflictPopupChange(true);

					yield return manager.ShowConflictPopup();

					CloudConflictPopupChange(false);
				}
			}
		}
	}
}
