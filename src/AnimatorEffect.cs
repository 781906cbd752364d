using UnityEngine;

/*
	Contains an Animator to Be Played when the Effect is Started, and optionally one when the Effect is Stopped
	
	Includes a AnimatorLayerExit script that Determines when the animator has finished (note: this will allow the animator to be in a looping state, but first be played through at least once)
	When an animator has finished it will self destruct.
*/
public class AnimatorEffect : Effect, IAnimatorLayerExited
{
	[SerializeField]
	protected Animator m_animator;

	[SerializeField]
	private string m_startTrigger;

	[SerializeField]
	private string m_stopTrigger;

	/// <summary>
	/// The controller must hold an AnimatorLayerExit behaviour, since its callback is set without a
	/// null check.
	/// </summary>
	private void Awake()
	{
		// Register our Callback against the Animator Exit Call
		AnimatorLayerExit layerExit = m_animator.GetBehaviour<AnimatorLayerExit>();
		layerExit.Callback = this;
	}

	public override void Start()
	{
		if (!string.IsNullOrEmpty(m_startTrigger))
		{
			m_animator.SetTrigger(m_startTrigger);
		}
	}

	public override void Stop()
	{
		if (!string.IsNullOrEmpty(m_stopTrigger))
		{
			// With a shared trigger, Stop only clears the pending trigger and sets nothing.
			if (m_startTrigger == m_stopTrigger)
			{
				// Trigger is Reused, so reset it to allow the trigger to be used again
				m_animator.ResetTrigger(m_stopTrigger);
			}
			else
			{
				m_animator.SetTrigger(m_stopTrigger);
			}
		}
	}

	public void OnAnimatorExited(Animator animator)
	{
		// The whole effect object is destroyed once the animator layer exits.
		Destroy(gameObject);
	}
}
