/*
 * Unity component holding two inspector-assigned references, with no behavior of its own.
 */
using UnityEngine;

public class ScreenScene : MonoBehaviour
{
    /// <summary>
    /// Resolves to UnityEngine.Object, so any Unity asset type can be assigned.
    /// </summary>
    public Object Scene;
    public Animator Flow;
}
