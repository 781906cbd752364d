/*
 * Offers helpers that drive an Animator's triggers and bool parameters, and forwards popup show
 * and close calls to the scene's WindowManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenManager : MonoBehaviour
{
	public Animator Flow;

	public WindowManager WindowManager;

	public List<GameObject> DeactivateOnSave;

	public List<GameObject> ActivateOnSave;

	private void OnEnable()
	{
		// The scene WindowManager is fetched on each enable. The ShowPopup and ClosePopup forwards
		// depend on this having happened first.
		WindowManager = SceneSingleton<WindowManager>.Instance;
	}

	public void TriggerAnimation(string animation)
	{
		// The bool cast is Unity's object check, so with no Animator assigned, or one that has
		// been destroyed, each animation helper does nothing.
		if ((bool)Flow)
		{
			Flow.SetTrigger(animation);
		}
	}

	public void ToggleAnimation(string animation)
	{
		if ((bool)Flow)
		{
			// Flips the bool parameter's current value, e.g. false becomes true.
			Flow.SetBool(animation, !Flow.GetBool(animation));
		}
	}

	public void DisableAnimation(string animation)
	{
		if ((bool)Flow)
		{
			Flow.SetBool(animation, value: false);
		}
	}

	public void EnableAnimation(string animation)
	{
		if ((bool)Flow)
		{
			Flow.SetBool(animation, value: true);
		}
	}

	/// <summary>
	/// Each overload returns the WindowManager's result unchanged.
	/// </summary>
	public bool ShowPopup<T>(string name, T arg0)
	{
		return WindowManager.ShowPopup(name, arg0);
	}

	public bool ShowPopup<T>(string name, T arg0, System.Action callBack)
	{
		return WindowManager.ShowPopup(name, arg0, callBack);
	}

	public bool ShowPopup<T>(string name, T arg0, System.Action<T> callBackWithResult)
	{
		return WindowManager.ShowPopup(name, arg0, callBackWithResult);
	}

	public void ClosePopup(Popup popup)
	{
		WindowManager.ClosePopup(popup);
	}

	public void ClosePopup<T>(Popup popup, T returnValue)
	{
		WindowManager.ClosePopup(popup, returnValue);
	}
}
