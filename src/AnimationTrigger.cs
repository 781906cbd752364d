/*
 * Forwards trigger, bool and integer parameter changes to an Animator by parameter name, so
 * callers such as UI events can drive animation; each call does nothing while no Animator is set.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour
{
    public Animator Anim;

    private void Start()
    {
        // Keeps an Animator assigned in the Inspector and only falls back to the one on this
        // GameObject.
        if(Anim == null)
        {
            Anim = GetComponent<Animator>();
        }
    }

    public void TriggerAnimation(string triggerName)
    {
        if (Anim != null)
        {
            Anim.SetTrigger(triggerName);
        }
    }

    public void SetAnimationBool(string boolName, bool value)
    {
        if(Anim != null)
        {
            Anim.SetBool(boolName, value);
        }
    }

    public void SetAnimationInt(string intName, int value)
    {
        if(Anim != null)
        {
            Anim.SetInteger(intName, value);
        }
    }
}
