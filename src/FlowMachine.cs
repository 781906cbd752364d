/*
 * Drives a hierarchical state flow. It keeps the states it can resolve by name and a stack of
 * active states, and it runs transitions as coroutines on an owner MonoBehaviour. That owner is
 * set by Initialise, which must come before any Trigger or Enter. A transition finds the newest
 * active state that holds a trigger with the given name. It exits the states above that one and
 * then enters the destination and any ancestors it needs. The active stack changes only through
 * StateEnter and StateExit, and Clear and OnEnable empty it, so ActiveState is the last state
 * entered and not yet exited. Trigger calls start a transition without waiting, while the Enter
 * overloads let a caller wait until it completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class FlowMachine : State 
{
	[SerializeField]
	List<State>	m_states = new List<State>();
	/// <summary>
	/// Active states in entry order, so the last is the innermost and newest; it is not serialized.
	/// </summary>
	List<State>	m_activeStates = new List<State>();
	MonoBehaviour m_owner;

	/// <summary>
	/// True while the private Enter coroutine runs a transition; ExitAllStates waits for it to go
	/// false.
	/// </summary>
	bool m_transitioning;

	public State ActiveState
	{
		get
		{
			if (m_activeStates.Count > 0)
			{
				return m_activeStates[m_activeStates.Count - 1];
			}

			return null;
		}
	}

	/// <summary>
	/// Must be called before any transition, because transitions and StartCoroutine both run on
	/// this owner.
	/// </summary>
	public void Initialise(MonoBehaviour owner)
	{
		m_owner = owner;
	}

	/// <summary>
	/// Drops runtime tracking so a re-enabled asset starts with no active states.
	/// </summary>
	private void OnEnable()
	{
		m_activeStates.Clear();
	}

	public void Clear()
	{
		// Also resets the inherited children, triggers, parent and behaviour, which leaves an
		// empty machine.
		m_states.Clear();
		m_activeStates.Clear();
		m_children.Clear();
		m_triggers.Clear();
		m_parent = null;
		m_behaviour = null;
	}

	public void AddState(State state)
	{
		m_states.Add(state);
	}

	/// <summary>
	/// Returns the first state whose Name matches, but as its DestinationState, so a history state
	/// yields the child it remembers, or null. States with the same name after the first are never
	/// reached.
	/// </summary>
	public State GetState(string stateName)
	{
		for (int i = 0; i < m_states.Count; i++)
		{
			var state = m_states[i];
			if (state.Name == stateName)
			{
				return state.DestinationState;
			}
		}

		return null;
	}

	/// <summary>
	/// Starts the transition without waiting and returns the destination before it has been
	/// entered. On failure it logs the active chain, such as "-&gt;Root-&gt;Map", and returns null.
	/// </summary>
	public State Trigger(string stateName)
    {
        Trigger trigger = null;
        var sourceState = this as State;
        State destinationState = null;

		var exitStates = new List<State>();

		if (GetTransitionContext(stateName, out sourceState, exitStates, out trigger, out destinationState))
        {
            m_owner.StartCoroutine(Enter(sourceState, exitStates, trigger, destinationState));
        }
        else
        {
            var debugFlow = string.Empty;
			foreach(var state in m_activeStates)
			{
				debugFlow += "->" + state.Name;
			}
            Debug.LogErrorFormat("State not found, or no valid trigger for state {0}\n{1}", stateName, debugFlow);
        }

        return destinationState;
    }

    /// <summary>
    /// Passes the context only when the resolved trigger is a TriggerType&lt;T&gt;. Otherwise no
    /// transition starts, but the resolved destination is still returned.
    /// </summary>
    public State Trigger<T>(string stateName, T context)
    {
        Trigger trigger = null;
        var sourceState = this as State;
        State destinationState = null;

        var exitStates = new List<State>();

		if (GetTransitionContext(stateName, out sourceState, exitStates, out trigger, out destinationState))
        {
            var typedTrigger = trigger as TriggerType<T>;
            if(typedTrigger)
            {
                typedTrigger.Context = context;
                m_owner.StartCoroutine(Enter(sourceState, exitStates, trigger, destinationState));
            }
        }
        else
        {
            var debugFlow = string.Empty;
			foreach(var state in m_activeStates)
			{
				debugFlow += "->" + state.Name;
			}
            Debug.LogErrorFormat("State not found, or no valid trigger for state {0}\n{1}", stateName, debugFlow);
        }

        return destinationState;
    }

    /// <summary>
    /// Coroutine form of the typed trigger: yielding it runs the transition inline, so the caller
    /// resumes only after the destination has been entered.
    /// </summary>
    public IEnumerator Enter<T>(string stateName, T context)
    {
        Trigger trigger = null;
        var sourceState = this as State;
        State destinationState = null;

        var exitStates = new List<State>();

        if (GetTransitionContext(stateName, out sourceState, exitStates, out trigger, out destinationState))
        {
            var typedTrigger = trigger as TriggerType<T>;
            if(typedTrigger)
            {
                typedTrigger.Context = context;
                yield return Enter(sourceState, exitStates, trigger, destinationState);
            }
        }
        else
        {
            var debugFlow = string.Empty;
			foreach(var state in m_activeStates)
			{
				debugFlow += "->" + state.Name;
			}
            Debug.LogErrorFormat("State not found, or no valid trigger for state {0}\n{1}", stateName, debugFlow);
        }
    }

    /// <summary>
    /// Untyped coroutine form; WindowFlow yields it to enter its default state and wait for it.
    /// </summary>
    public IEnumerator Enter(string stateName)
    {
        Trigger trigger = null;
        var sourceState = this as State;
        State destinationState = null;

        var exitStates = new List<State>();

        if (GetTransitionContext(stateName, out sourceState, exitStates, out trigger, out destinationState))
        {
            yield return Enter(sourceState, exitStates, trigger, destinationState);
        }
        else
        {
            var debugFlow = string.Empty;
			foreach(var state in m_activeStates)
			{
				debugFlow += "->" + state.Name;
			}
            Debug.LogErrorFormat("State not found, or no valid trigger for state {0}\n{1}", stateName, debugFlow);
        }
    }

	/// <summary>
	/// Runs one transition. On entry, exitStates already holds the active states above the
	/// trigger's source, newest first.
	/// </summary>
	IEnumerator Enter(State sourceState, List<State> exitStates, Trigger trigger, State destinationState)
	{
		m_transitioning = true;

        // When the parents differ, the source and its ancestors are queued for exit. The walk
        // stops at the root, at the destination itself, or at a state for which
        // destination.HasCommonParent is true.
        if (sourceState.Parent != destinationState.Parent)
        {
            var enterStates = new List<State>();

            var commonParent = sourceState;
            while (commonParent.Parent && !destinationState.HasCommonParent(commonParent) && commonParent != destinationState)
            {
                exitStates.Add(commonParent);
                commonParent = commonParent.Parent;
            }
            // Collects the destination and its ancestors up to commonParent, innermost first.
            // Reversing makes outer states enter first: with D under Q under the common parent, Q
            // enters before D.
            var destinationParent = destinationState;
            while (destinationParent && destinationParent != commonParent)
            {
                enterStates.Add(destinationParent);
                destinationParent = destinationParent.Parent;
            }

            enterStates.Reverse();

            // Entering a SubState keeps the current states active, so nothing is exited.
            if (enterStates.Count > 0 && enterStates[0] is SubState)
            {
                exitStates.Clear();
            }

            for (var i = 0; i < exitStates.Count; ++i)
            {
                yield return exitStates[i].Exit();
            }
            for (var i = 0; i < enterStates.Count; ++i)
            {
                yield return enterStates[i].Enter(trigger);
            }
        }
        else
        {
            // With the same parent, a SubState destination is stacked on top of the source. Any
            // other destination replaces the source after the states above it have been exited.
            if(!(destinationState is SubState))
            {
                for (var i = 0; i < exitStates.Count; ++i)
                {
                    yield return exitStates[i].Exit();
                }
                yield return sourceState.Exit();
            }

            yield return destinationState.Enter(trigger);
        }

        m_transitioning = false;
    }

	/// <summary>
	/// Exits every active state, newest first, but only once any running transition has finished,
	/// so the stack is not changing underneath.
	/// </summary>
	public IEnumerator ExitAllStates()
	{
		yield return new WaitWhile(() =>
		{
			return m_transitioning;
		});

		// Copied so the loop is unaffected if exiting removes entries through StateExit.
		var exitStates = new List<State>(m_activeStates);
		exitStates.Reverse();
		for (var i = 0; i < exitStates.Count; ++i)
		{
			yield return exitStates[i].Exit();
		}
	}

	/// <summary>
	/// Resolves a name into source, trigger and destination. It returns true only when a
	/// destination state was found.
	/// </summary>
	private bool GetTransitionContext(string stateName, out State sourceState, List<State> exitStates, out Trigger trigger, out State destinationState)
    {
        sourceState = this;
        destinationState = null;
        trigger = null;
        // With nothing active, the name is looked up directly and a new Trigger is built, with the
        // machine itself as the source.
        if (m_activeStates.Count == 0)
        {
            var state = GetState(stateName);
            if (state)
            {
                destinationState = state;
                trigger = ScriptableObject.CreateInstance<Trigger>().Construct(this, stateName);
            }
        }
        else
        {
            // Searches from the newest active state down, and queues for exit each state passed
            // without a matching trigger. Example: with active [A,B,C] and only B holding the
            // trigger, exitStates is [C] and B is the source.
            for (var i = m_activeStates.Count - 1; i >= 0; i--)
            {
                var state = m_activeStates[i];
                trigger = state.GetTrigger(stateName);
                if (trigger)
                {
                    sourceState = state;
                    destinationState = GetState(trigger.Destination);
                    break;
                }
                else
                {
                    exitStates.Add(state);
                }
            }
        }
		return destinationState != null;
    }

	public void StateEnter(State state)
	{
		m_activeStates.Add(state);
	}

	public void StateExit(State state)
	{
		m_activeStates.Remove(state);
	}

	/// <summary>
	/// Lets states run coroutines on the owner set by Initialise.
	/// </summary>
	public Coroutine StartCoroutine(IEnumerator e)
	{
		return m_owner.StartCoroutine(e);
	}
}
