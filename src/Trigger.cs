using System.Collections;
using UnityEngine;

/// <summary>
/// A named way out of a state: the trigger of that name leads to the state named by Destination.
/// </summary>
public class Trigger : ScriptableObject
{
	[SerializeField]
	string m_destination;

	State m_source;

	public string Destination { get { return m_destination; } }

	/// <summary>
	/// A trigger named after the state it leads to, from the given state.
	/// </summary>
	public Trigger Construct(State source, string destination)
	{
		m_source = source;
		m_destination = destination;
		name = destination;
		return this;
	}

	/// <summary>
	/// Runs the behaviour's Enter for a state entered through this trigger.
	/// </summary>
	internal virtual IEnumerator EnterBehaviour(StateBehaviour behaviour)
	{
		return EnterWithoutContext(behaviour);
	}

	internal static IEnumerator EnterWithoutContext(StateBehaviour behaviour)
	{
		var enterable = behaviour as IEnterable;
		return enterable != null ? enterable.Enter() : null;
	}
}
