/*
 * Fires animator triggers when the state is entered and exited. A trigger is set only if its name
 * is non-empty and the assigned asset implements IAnimator.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Animator")]
public class AnimatorStateBehaviour : StateBehaviour, IEnterable
{
	[SerializeField]
	string m_enterTrigger;

	[SerializeField]
	string m_exitTrigger;

	/// <summary>
	/// Held as a ScriptableObject and cast to IAnimator at each use. Any asset that does not
	/// implement it makes both triggers do nothing.
	/// </summary>
	[SerializeField]
	ScriptableObject m_animatable;

	public IEnumerator Enter ()
	{
		if( !string.IsNullOrEmpty ( m_enterTrigger ) )
		{
			var animatable = m_animatable as IAnimator;
			if( null != animatable )
			{
				animatable.Animator.SetTrigger ( m_enterTrigger );
			}
		}

		yield break;
	}

	public override IEnumerator Exit ()
	{
		if( !string.IsNullOrEmpty ( m_exitTrigger ) )
		{
			var animatable = m_animatable as IAnimator;
			if( null != animatable )
			{
				animatable.Animator.SetTrigger ( m_exitTrigger );
			}
		}

		yield break;
	}
}
