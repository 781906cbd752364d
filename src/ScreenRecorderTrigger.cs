/*
 * Starts or stops recording for a configured moment when the object is enabled or disabled. For
 * the Callback type, this happens only when DoAction is called from elsewhere.
 */
using MelriLor.Core;
using UnityEngine;

public class ScreenRecorderTrigger : MonoBehaviour
{
	public enum Action
	{
		On,
		Off,
	}
    public enum Type
    {
        OnEnable,
        OnDisable,
        Callback
    }

	[SerializeField] private Type m_type;
	[SerializeField] private Action m_action;
	[SerializeField] private ScreenRecorderSettings.Moment m_moment;

	void OnEnable()
	{
		if( m_type == Type.OnEnable )
			DoAction();
	}

	void OnDisable()
	{
        // The blank line does not split the if; DoAction still runs only for the OnDisable type.
        if( m_type == Type.OnDisable )

			DoAction();
	}

    public void DoAction()
    {
        var Recorder = Singleton<PlatformServices>.Instance.ScreenRecorder;

        bool enabled = Recorder.Settings[m_moment];
        // A moment whose preference is off is never started or stopped by this trigger.
        if (!enabled)
            return;

        if (m_action == Action.On)
            Recorder.StartRecording(m_moment);
        else if (m_action == Action.Off)
            Recorder.StopRecording(m_moment);
    }
}
