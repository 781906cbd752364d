/*
 * Callback that receives the Unity Animator whose layer exit is being reported.
 */
using UnityEngine;

public interface IAnimatorLayerExited
{
	void OnAnimatorExited(Animator animator);
}
