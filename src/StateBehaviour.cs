using System.Collections;
using UnityEngine;

/// <summary>
/// What a state does: a behaviour that implements IEnterable (or IEnterable with a context) is entered
/// with its state, and every behaviour is exited with it.
/// </summary>
public class StateBehaviour : ScriptableObject
{
	protected State m_state;

	internal void Attach(State state)
	{
		m_state = state;
	}

	public virtual IEnumerator Exit()
	{
		yield break;
	}
}
