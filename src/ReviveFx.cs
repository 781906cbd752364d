/*
 * Starts a normal camera shake lasting ShakeDuration when DoNormalRumble is called.
 */
using UnityEngine;

public class ReviveFx : MonoBehaviour {

	public float ShakeDuration;

	public void DoNormalRumble()
	{
		MelriLor.Core.SceneSingleton<CameraShake>.Instance.DoNormalShake(ShakeDuration);
	}

}
