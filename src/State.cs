using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A state of the window flow. Entering it makes it active in its machine and runs its behaviour's Enter,
/// with the trigger's context when the behaviour takes one; exiting runs the behaviour's Exit and makes it
/// inactive. The machine is the root of the parent chain; its StateEntered tells of every state entered in it.
/// </summary>
public class State : ScriptableObject
{
	[SerializeField]
	protected State m_parent;
	[SerializeField]
	protected List<State> m_children = new List<State>();
	[SerializeField]
	protected List<Trigger> m_triggers = new List<Trigger>();
	[SerializeField]
	protected StateBehaviour m_behaviour;

	public event Action<State> StateEntered;

	public string Name { get { return name; } }

	public State Parent { get { return m_parent; } }

	public virtual State DestinationState { get { return this; } }

	/// <summary>
	/// Set once the state has exited, cleared when it is entered again.
	/// </summary>
	public bool StateHasExited { get; private set; }

	public FlowMachine Machine
	{
		get
		{
			State root = this;
			while (root.m_parent)
			{
				root = root.m_parent;
			}
			return root as FlowMachine;
		}
	}

	/// <summary>
	/// True when the given state is one of this state's ancestors.
	/// </summary>
	public bool HasCommonParent(State state)
	{
		for (State parent = m_parent; parent; parent = parent.m_parent)
		{
			if (parent == state)
			{
				return true;
			}
		}
		return false;
	}

	public Trigger GetTrigger(string triggerName)
	{
		for (int i = 0; i < m_triggers.Count; i++)
		{
			if (m_triggers[i] && m_triggers[i].name == triggerName)
			{
				return m_triggers[i];
			}
		}
		return null;
	}

	public virtual IEnumerator Enter(Trigger trigger)
	{
		StateHasExited = false;
		FlowMachine machine = Machine;
		if (machine)
		{
			machine.StateEnter(this);
			if (machine != this && machine.StateEntered != null)
			{
				machine.StateEntered(this);
			}
		}
		if (StateEntered != null)
		{
			StateEntered(this);
		}
		if (m_behaviour)
		{
			m_behaviour.Attach(this);
			IEnumerator entering = trigger ? trigger.EnterBehaviour(m_behaviour) : Trigger.EnterWithoutContext(m_behaviour);
			if (entering != null)
			{
				yield return entering;
			}
		}
	}

	public IEnumerator Exit()
	{
		if (m_behaviour)
		{
			yield return m_behaviour.Exit();
		}
		FlowMachine machine = Machine;
		if (machine)
		{
			machine.StateExit(this);
		}
		StateHasExited = true;
	}
}
