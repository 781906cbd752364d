/*
 * Show activates the callout and waits until its GameObject is deactivated; NormalCameraShake
 * forwards a duration.
 */
using System.Collections;
using UnityEngine;

public class FinalBlowCallout : MonoBehaviour
{
	public IEnumerator Show()
	{
		gameObject.SetActive( true );

		yield return new WaitWhile(() => gameObject.activeSelf );
	}

	public void NormalCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoNormalShake(duration);
	}
}
