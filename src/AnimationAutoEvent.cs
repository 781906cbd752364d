using UnityEngine;

/// <summary>
/// Sends m_method by SendMessage once per state entry, either on entry or when the state first
/// reaches its end.
/// </summary>
public class AnimationAutoEvent : StateMachineBehaviour
{
	public enum Mode
	{
		OnEnter,
		OnAnimationEnd,
	}

	[SerializeField]
	private string m_method;

	[SerializeField]
	private string m_paramString;

	[SerializeField]
	private bool m_sendToParent;

	[SerializeField]
	private Mode m_mode = Mode.OnEnter;

	private bool m_processed = false;
	private AnimatorWaitContext m_context;

	override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// Reset on every entry so a re-entered state fires again.
		m_processed = false;
		m_context = new AnimatorWaitContext
		{
			Animator = animator,
			ParamString = m_paramString
		};

		if ( m_mode != Mode.OnEnter ) return;

		SendEvent( animator );
	}

	override public void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// normalizedTime reaches 1 at the end of the first loop; m_processed stops it firing on
		// later loops.
		if ( m_processed || ( m_mode == Mode.OnAnimationEnd && stateInfo.normalizedTime < 1.0f ) ) return;

		SendEvent( animator );
	}

	private void SendEvent( Animator animator )
	{
		// No matter how we THINK it works, this is apparently a real thing, yo:
		// https://answers.unity.com/questions/611040/how-to-send-messages-through-multiple-layers-of-gam.html
		// Yep, this code is in the API docs.

		// If it's true, it will -apparently- send it to EVERY object it can traverse up to.
		MM.Log.DebugYellow("LAUNCH EFFECT COMPLETE: {0}", animator.gameObject.name);

		if ( m_sendToParent )
		{
			// Calls the method on every receiving component of this object and each ancestor, not
			// only the first.
			animator.SendMessageUpwards( m_method, m_context, SendMessageOptions.DontRequireReceiver );
		}
		else
		{
			animator.SendMessage( m_method, m_context, SendMessageOptions.DontRequireReceiver );
		}

		m_processed = true;
	}
}
