/*
 * A state whose DestinationState is the child that last raised StateEntered. A lookup by its name
 * therefore lands on that child, or on nothing before any child has entered. The remembered child
 * is cleared when the state is enabled and again after the state itself is entered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HistoryState : State
{
	private State m_previousState;

	public override State DestinationState { get { return m_previousState; } }

	private void OnEnable()
	{
		m_previousState = null;

		for (int i = 0; i < m_children.Count; i++)
		{
			m_children[i].StateEntered += OnChildEntered;
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < m_children.Count; i++)
		{
			m_children[i].StateEntered -= OnChildEntered;
		}
	}

	public override IEnumerator Enter(Trigger trigger)
	{
		yield return base.Enter(trigger);
		m_previousState = null;
	}

	void OnChildEntered(State state)
	{
		m_previousState = state;
	}
	void OnChildExited(State state)
	{
	}
}
