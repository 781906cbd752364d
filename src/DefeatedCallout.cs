/*
 * Show activates the defeat callout and waits until AnimationEnd is called. The shake methods pass
 * their duration to the scene's camera shake, and the strong one also explodes the board backing.
 */
using System.Collections;
using UnityEngine;

public class DefeatedCallout : MonoBehaviour
{
	[SerializeField]
	private Animator		m_animator;

	private bool			m_animationCompleted;

	public IEnumerator Show()
	{
		gameObject.SetActive( true );

		m_animationCompleted = false;

		yield return new WaitUntil( () => m_animationCompleted );
	}

	public void WeakCameraShake( float duration )
	{
		SceneSingleton<CameraShake>.Instance.DoWeakShake( duration );
	}

	public void NormalCameraShake( float duration )
	{
		SceneSingleton<CameraShake>.Instance.DoNormalShake( duration );
	}

	public void StrongCameraShake( float duration )
	{
		SceneSingleton<CameraShake>.Instance.DoStrongShake( duration );
		SceneSingleton<BoardBacking>.Instance.ExplodeBoard();
	}

	public void AnimationEnd()
	{
		m_animationCompleted = true;
	}
}
