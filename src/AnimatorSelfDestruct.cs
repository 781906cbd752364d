using UnityEngine;

/*
	Simple State Machine Behavior to be Attached when you want an animator to delete itself. 
	A Typical Use Case is an effect that self destructs when completed 

	Also provides a mode that disables rather than destroys, its upto you to decide what this does in the OnDisable Callback.
*/
public class AnimatorSelfDestruct : StateMachineBehaviour
{

	public enum Mode
	{
		Disable,
		Destroy,
		Pool
	}

	[SerializeField]
	private Mode m_mode;

	[SerializeField]
	private bool m_updateBeforeDisable;

	private bool m_updating;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_updating)
		{
			return;
		}

		// The optional zero-length update lets the animator apply the state's first frame before
		// the object is hidden. The flag stops that update from re-entering this method.
		if (m_updateBeforeDisable && !m_updating)
		{
			m_updating = true;
			animator.Update(0);
			m_updating = false;
		}

		if (m_mode == Mode.Disable)
		{
			animator.gameObject.SetActive(false);
		}
		else if (m_mode == Mode.Destroy)
		{
			GameObject.Destroy(animator.gameObject);
		}
		else if (m_mode == Mode.Pool)
		{
			// Pool mode returns the object to the scene pool instead of destroying it.
			SceneSingleton<ObjectPool>.Instance.Despawn(animator.gameObject);
		}
	}
}
