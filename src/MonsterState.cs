/*
 * Links an animator bool to the state with the same name. OnEnable hashes both names; Enter and
 * Exit set the bool true or false. OnStateEnter and OnStateExit update m_entered and m_animated
 * only when the state's short name hash matches m_name.
 */
using System;

using UnityEngine;

public class MonsterState : StateMachineBehaviour 
{
	[SerializeField]
	private string m_name;

	[SerializeField]
	private string m_exitName;

	private int m_nameHash;
	private int m_exitNameHash;

	private int m_enterCount;
	private int m_exitCount;

	private bool m_animated;
	private bool m_entered;

	private Animator m_animator;

	public String Name
	{
		get { return m_name; }
	}

	/// <summary>
	/// Must run before Enter or Exit, which use the stored animator; returns itself for chaining.
	/// </summary>
	public MonsterState Construct(Animator animator)
	{
		m_animator = animator;

		return this;
	}

	// Monster States are explicitly set in editor to avoid delays when using animator controls at runtime
	private void OnEnable()
	{
		m_nameHash = Animator.StringToHash(m_name);
		m_exitNameHash = Animator.StringToHash(m_exitName);
	}

	public void Enter()
	{
		m_animator.SetBool(m_nameHash, true);
	}

	public void Exit()
	{
		m_animator.SetBool(m_nameHash, false);
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (stateInfo.shortNameHash == m_nameHash)
		{
			m_entered = true;
			m_animated = false;
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (stateInfo.shortNameHash == m_nameHash)
		{
			m_entered = false;
			m_animated = true;
		}
	}
}
