/*
 * On entering its state, calls the configured method on the animator's GameObject, or also on its
 * parents, passing a context with the animator and a string parameter. RequireReceiver makes Unity
 * log an error when no component handles the method.
 */
using UnityEngine;

/*
 * Simple state behaviour that sends a message to a component attached to this animator
 */
public class AnimatorWaitContext
{
	public Animator Animator { get; set; }
	public string ParamString { get; set; }
}

public class AnimatorSendMessage : StateMachineBehaviour 
{
	[SerializeField]
	private string m_method;

	[SerializeField]
	private string m_paramString;

	[SerializeField]
	private bool m_sendToParent;

	private AnimatorWaitContext m_context;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_context = new AnimatorWaitContext { Animator = animator, ParamString = m_paramString };

		if (m_sendToParent)
		{
			animator.SendMessageUpwards(m_method, m_context, SendMessageOptions.RequireReceiver);
		}
		else
		{
			animator.SendMessage(m_method, m_context, SendMessageOptions.RequireReceiver);	
		}
	}
}
