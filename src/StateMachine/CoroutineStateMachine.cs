/*
 * Runs coroutine states in which yielding an IEnumerator enters a nested state. When the nested
 * state finishes, its parent resumes as a new coroutine on the given MonoBehaviour.
 */
using System.Collections;
using UnityEngine;

namespace StateMachine
{
    public class CoroutineStateMachine
    {
        MonoBehaviour m_monoBehaviour;

        public CoroutineStateMachine(MonoBehaviour monoBehaviour)
        {
            m_monoBehaviour = monoBehaviour;
        }

        public IEnumerator StartNewLoop(IEnumerator enumerator)
        {
            return Loop(enumerator);
        }

        IEnumerator Loop(IEnumerator currentState, IEnumerator previousState = null)
        {
            while (currentState.MoveNext())
            {
                var nextContext = currentState.Current as IEnumerator;
                if (nextContext != null)
                {
                    // The child runs as a separate coroutine with the parent wrapped as
                    // previousState. This loop then ends, so the enumerator from StartNewLoop
                    // finishes when the first nested state starts.
                    m_monoBehaviour.StartCoroutine(Loop(nextContext, Loop(currentState, previousState)));
                    yield break;
                }

                // Non-IEnumerator yields, such as WaitForSeconds, pass through to Unity.
                yield return currentState.Current;
            }

            if (previousState != null)
            {
                // The parent enumerator keeps its position, so it resumes right after the yield
                // that entered the child.
                m_monoBehaviour.StartCoroutine(Loop(previousState));
            }
        }
    }
}
