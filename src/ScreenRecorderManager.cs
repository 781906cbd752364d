/*
 * Wraps the screen recorder so that recordings are tied to one gameplay moment at a time.
 * StartRecording sets the current moment, and a discard or a start error clears it. StopRecording
 * leaves it set, so the finished recording can still be previewed. Recorder events update preview
 * availability and visibility, which the preview coroutine polls.
 */
using MelriLor;
using MelriLor.Core;
using MelriLor.Social;
using UnityEngine;

using System.Collections;

public class ScreenRecorderManager
{
	public MelriLor.Social.ScreenRecorder Recorder { get; private set; }
	public ScreenRecorderSettings Settings { get; private set; }

	/// <summary>
	/// Null means no recording is tracked; comparing null with any moment gives false.
	/// </summary>
	private ScreenRecorderSettings.Moment? m_currentRecording;
	private bool m_previewAvailable;
	private bool m_previewVisible;
	private Coroutine m_previewCoroutine;

	public ScreenRecorderManager( MelriLor.Social.ScreenRecorder recorder, ScreenRecorderSettings settings )
	{
		Recorder = recorder;
		Settings = settings;

		Recorder.OnReplayKitPreviewFinished += OnReplayKitPreviewFinished;
		Recorder.OnReplayKitPreviewAvailable += OnReplayKitPreviewAvailable;
		Recorder.OnReplayKitStartRecordingError += OnReplayKitStartRecordingError;
	}

    public void StartRecording( ScreenRecorderSettings.Moment moment )
    {
        if ( Recorder.ReplayKitEnabled() )
        {
            Log.Debug( "Starting recording for {0}", moment.ToString() );
            m_currentRecording = moment;

            Recorder.StartRecording();
        }
    }

    public void StopRecording( ScreenRecorderSettings.Moment moment )
    {
        // Stopping a moment other than the one being recorded is ignored.
        if ( m_currentRecording == moment )
        {
            Log.Debug( "Stopping recording for {0}", moment.ToString() );
            Recorder.StopRecording();
        }
    }

	public bool HasStartedRecording( ScreenRecorderSettings.Moment moment )
	{
		return m_currentRecording == moment;
	}

	public bool HasRecording( ScreenRecorderSettings.Moment moment )
	{
		// Availability can come from the recorder's own flag or from the availability event.
		if( m_currentRecording == moment && ( Recorder.PreviewAvailable || m_previewAvailable ) )
		{
			return true;
		}

		return false;
	}

    public void ShowPreviewWhenAvailable( ScreenRecorderSettings.Moment moment, bool autoDiscardPreview )
    {
        Log.Debug( "ShowPreviewWhenAvailable" );
        // The coroutine runs on the recorder component because this class is not a MonoBehaviour.
        // Its handle is kept so that a lost preview can stop it.
        m_previewCoroutine = Recorder.StartCoroutine( ShowPreviewWhenAvailableCoroutine( moment, autoDiscardPreview ) );
    }

	private IEnumerator ShowPreviewWhenAvailableCoroutine( ScreenRecorderSettings.Moment moment, bool autoDiscardPreview )
	{
		// Nothing happens unless this moment is the one being recorded.
		if( HasStartedRecording( moment ) )
		{
			Log.Debug( "Waiting for recording to finish processing for " + moment.ToString() );

            // Clear any recordings that were unable to preview.
            m_previewAvailable = false;

            yield return new WaitUntil( () => HasRecording( moment ) );

            Log.Debug( "Displaying recording for " + moment.ToString() );
            Recorder.DisplayRecording();

			m_previewVisible = true;
			// The preview-finished event clears this flag and ends the wait; only then is the
			// recording discarded, if that was requested.
			yield return new WaitUntil( () => !m_previewVisible );

            if( autoDiscardPreview )
            {
                DiscardRecording( moment );
            }
        }
	}

	public void DiscardRecording( ScreenRecorderSettings.Moment moment )
	{
		if( m_currentRecording == moment )
		{
			Log.Debug( "Discarding recording for {0}", moment.ToString() );
			Recorder.DiscardRecording();
			m_currentRecording = null;
		}
	}

	private void OnReplayKitPreviewFinished()
	{
		m_previewVisible = false;
	}

	private void OnReplayKitPreviewAvailable( bool available )
	{
		m_previewAvailable = available;

		// Losing availability cancels a pending preview coroutine so it does not go on waiting.
		if( !available && m_previewCoroutine != null )
		{
			// Stop the waiting preview coroutine through the handle returned when it was started.
			Recorder.StopCoroutine( m_previewCoroutine );
			m_previewCoroutine = null;
		}
	}

	private void OnReplayKitStartRecordingError()
	{
		// Clearing the moment after a failed start turns later stop, preview and discard calls for
		// it into no-ops.
		m_currentRecording = null;
	}
}
