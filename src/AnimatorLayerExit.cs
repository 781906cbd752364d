/*
 * Relays a state machine's exit to an optional listener, passing the Animator.
 */
using UnityEngine;

public class AnimatorLayerExit : StateMachineBehaviour
{
    public IAnimatorLayerExited Callback;

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        // With no Callback assigned, exits are silently ignored.
        if (Callback != null)
        {
            Callback.OnAnimatorExited(animator);
        }
    }
}
