/*
 * Boot scene state whose Enter and Exit only run the base SceneStateBehaviour steps.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Boot")]
public class BootStateBehaviour : SceneStateBehaviour
{
    public override IEnumerator Enter ()
    {
        yield return base.Enter ();
    }

    public override IEnumerator Exit ()
    {
        yield return base.Exit ();
    }
}
