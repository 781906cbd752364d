/*
 * Turns on the Animator's LevelUp bool each time this component is enabled.
 */
using UnityEngine;

public class LevelUpAnim : MonoBehaviour
{
    [SerializeField]
    private Animator m_Animator;

    void OnEnable()
    {
        // OnEnable runs on every enable, so re-enabling sets the bool again.
        m_Animator.SetBool("LevelUp", true);
    }
}
