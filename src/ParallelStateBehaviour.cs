/*
 * Groups several behaviours into one. Entering runs Enter on each member that is IEnterable, in
 * list order, each finishing before the next begins. Exiting exits every member in reverse list
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParallelStateBehaviour : StateBehaviour, IEnterable
{
	[SerializeField]
	List<StateBehaviour> m_behaviours = new List<StateBehaviour>();

	/// <summary>
	/// Appends to any serialized behaviours and returns this for chaining.
	/// </summary>
	public ParallelStateBehaviour Construct(params StateBehaviour[] behaviours)
	{
		m_behaviours.AddRange(behaviours);
		return this;
	}

	public IEnumerator Enter()
	{
		for(int i = 0; i < m_behaviours.Count; i++)
		{
			var enterable =  (m_behaviours[i] as IEnterable);
			if(enterable != null)
			yield return enterable.Enter();
		}
	}

	public override IEnumerator Exit()
	{
		for(int i = m_behaviours.Count - 1; i >= 0; i--)
		{
			yield return m_behaviours[i].Exit();
		}
	}
}
