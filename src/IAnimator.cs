/*
 * Exposes a Unity Animator from whichever object implements this interface.
 */
using UnityEngine;

public interface IAnimator
{
	Animator Animator { get; }
}
