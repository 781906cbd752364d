/*
 * Activates an animated camera-shake effect and waits until AnimationEnd is called; the three
 * shake methods forward a duration to the scene's CameraShake at weak, normal or strong strength.
 */
using System.Collections;
using UnityEngine;

public class VFXCameraShake : MonoBehaviour
{
	[SerializeField] private Animator m_animator;

	private bool m_animationCompleted;

	public IEnumerator Show()
	{
		gameObject.SetActive(true);
		// Resetting the flag before waiting keeps an AnimationEnd from an earlier run from ending
		// this one at once.
		m_animationCompleted = false;

		int endState = Animator.StringToHash ("End");

		yield return new WaitUntil (()=>m_animationCompleted);
	}
		
	public void WeakCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoWeakShake (duration);
	}

	public void NormalCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoNormalShake (duration);
	}

	public void StrongCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoStrongShake (duration);
	}

	public void AnimationEnd()
	{
		m_animationCompleted = true;
	}
}
