/*
 * Wraps Unity's ReplayKit calls and turns their boolean results into events for the UI.
 */
using System;
using UnityEngine;
using UnityEngine.Apple.ReplayKit;

namespace MelriLor.Social
{
	/// <summary>
	/// Records the screen with ReplayKit and reports what becomes of the recording and its preview.
	/// </summary>
	public class ScreenRecorder : MonoBehaviour
	{
		public event Action OnReplayKitPreviewFinished;
		public event Action<bool> OnReplayKitPreviewAvailable;
		public event Action OnReplayKitStartRecordingError;

		public bool PreviewAvailable
		{
			get { return ReplayKit.recordingAvailable; }
		}

		public bool ReplayKitEnabled()
		{
			return ReplayKit.APIAvailable;
		}

		public void StartRecording()
		{
			// The warning and the error event happen only when something listens to the event.
			if (!ReplayKit.StartRecording() && OnReplayKitStartRecordingError != null)
			{
				Debug.LogWarning("ScreenRecorder: " + ReplayKit.lastError);
				OnReplayKitStartRecordingError();
			}
		}

		public void StopRecording()
		{
			bool stopped = ReplayKit.StopRecording();
			if (OnReplayKitPreviewAvailable != null)
			{
				// True only when the recording stopped and ReplayKit holds a recording to preview.
				OnReplayKitPreviewAvailable(stopped && ReplayKit.recordingAvailable);
			}
		}

		public void DisplayRecording()
		{
			// Raised here only when Preview returns false.
			if (!ReplayKit.Preview() && OnReplayKitPreviewFinished != null)
			{
				OnReplayKitPreviewFinished();
			}
		}

		public void DiscardRecording()
		{
			ReplayKit.Discard();
		}
	}
}
