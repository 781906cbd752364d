/*
 * Controls the intro story screen. From Start until OnDestroy it keeps the device awake and pauses
 * cross-promotion, and from enable it runs the cloud conflict check. Facebook restore progress and
 * the conflict popup each freeze the animator and change the button states. A triggered Facebook
 * restore or a resolved conflict sets both Completed and Canceled, while skipping sets only
 * Completed. Taps jump the animation to the next skip time or, past the last one, start the first
 * city map node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor;
using MelriLor.CrossPromo;
using MelriLor.Core;

public class StoryIntro : MonoBehaviour
{
	public CloudConflictChecker cloudConflictChecker;
	public FacebookRestore facebookRestore;
	public Animator Animator;
	public List<float> SkipTimers;
	public UberButton RestoreButton,SkipButton;
	public  bool Completed{ get; private set; }
	
	public bool Canceled{ get; private set; }
	
	void Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		CrossPromo.Instance.Pause();
		BootLoader.Instance.Loaded();
		Funnel.Track("intro_anima_start");
	}

	private void OnEnable()
	{
		// Only Completed is reset on enable; Canceled keeps any earlier value.
		Completed = false;
		facebookRestore.FacebookRestoreChange += OnFacebookRestoreChanged;
		facebookRestore.FacebookRestoreTriggered += OnResetRequested;

		CloudSaveManager manager = PlatformServices.Instance.CloudSaveManager;
		manager.OnCloudConflictResolved += (profile) => OnResetRequested();

		cloudConflictChecker.CloudConflictPopupChange += OnCloudSaveChanged;
		cloudConflictChecker.StartCloudConflictCheck();
	}

	void OnDestroy()
	{
		cloudConflictChecker.StopCloudConflictCheck();
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		CrossPromo.Instance.Resume();
	}

	public void Test()
	{
		StartCoroutine(StartDelayed());
	}

	IEnumerator StartDelayed()
	{
		yield return new WaitForSeconds(1);
		OnSkip();
	}
	
	public void StartBattle()
	{
		Funnel.Track("intro_anima_end");

		MapNode node = PlayerState.Instance.Map.City.Nodes[0];

		node.Start();

		BootLoader.Instance.Loading(false);
	}
	
	public void OnSkip()
	{
		Completed = true;
	}

	public void OnTap()
	{
		AnimatorStateInfo stateInfo = Animator.GetCurrentAnimatorStateInfo(0);

		if (stateInfo.IsName("StoryIntroMain") == false)
			return;

		// Converts normalized time to seconds; for example, 0.5 of a 10 s clip gives 5 s.
		float time = stateInfo.normalizedTime*stateInfo.length;

		// The first entry later than the current time is used, so list order decides the target.
		// With 5 s elapsed and timers 3, 8, 12, the clip jumps to 8 s, which is 0.8 normalized for
		// a 10 s clip.
		foreach (float skipTimer in SkipTimers)
		{
			if (skipTimer > time)
			{
				float normalizedTime = (1.0f/stateInfo.length)*skipTimer;
				Animator.Play("StoryIntroMain", 0, normalizedTime);
				return;
			}
		}
		
		StartBattle();
	}

	private void OnResetRequested()
	{
		Completed = true;
		Canceled = true;
	}

	private void OnFacebookRestoreChanged(bool restoring)
	{
		if (restoring)
		{
			Animator.enabled = false;
			RestoreButton.ShowLoading();
			SkipButton.ButtonState = ButtonType.Inactive;
		}
		else
		{
			Animator.enabled = true;
			RestoreButton.HideLoading();
			SkipButton.ButtonState = ButtonType.CTP;
		}
	}

	private void OnCloudSaveChanged(bool showing)
	{
		if (showing)
		{
			Animator.enabled = false;
			RestoreButton.ButtonState = ButtonType.Inactive;
			SkipButton.ButtonState = ButtonType.Inactive;
		}
		else
		{
			Animator.enabled = true;
			RestoreButton.ButtonState = ButtonType.Social;
			SkipButton.ButtonState = ButtonType.CTP;
		}
	}
}
