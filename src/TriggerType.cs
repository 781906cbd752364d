using System.Collections;

/// <summary>
/// A trigger that carries a context to the state it enters: a behaviour taking that type of context gets it.
/// </summary>
public class TriggerType<T> : Trigger
{
	public T Context { get; set; }

	internal override IEnumerator EnterBehaviour(StateBehaviour behaviour)
	{
		var enterable = behaviour as IEnterable<T>;
		return enterable != null ? enterable.Enter(Context) : base.EnterBehaviour(behaviour);
	}
}
