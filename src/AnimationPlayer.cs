using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays one state of its animator and calls back when the state has played through, or, when
/// looping, once the animator has left it.
/// </summary>
public class AnimationPlayer : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator;

	public void Play(bool loop, Action finished, string animName)
	{
		StopAllCoroutines();
		m_animator.Play(animName, 0, 0f);
		StartCoroutine(WaitForEnd(loop, finished, Animator.StringToHash(animName)));
	}

	private IEnumerator WaitForEnd(bool loop, Action finished, int state)
	{
		yield return null;

		AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
		while (info.shortNameHash == state && (loop || info.normalizedTime < 1f))
		{
			yield return null;
			info = m_animator.GetCurrentAnimatorStateInfo(0);
		}

		if (finished != null)
		{
			finished();
		}
	}
}
