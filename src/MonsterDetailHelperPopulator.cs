/*
 * Shows a button that makes the displayed monster the player's friend helper, sends that request
 * to the server, and redraws the button once it succeeds. Populate must run before the button can
 * be pressed, because the coroutine sends the monster stored there. The button is re-subscribed
 * each time the object is enabled, and it is hidden while NUF.HelperEnabled() returns false.
 */
using System;
using System.Collections;
using Definitions;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MM.Online;

using ServiceRequest = MM.Online.ServiceRequest;
using Requests = MM.Online.Requests;

public class MonsterDetailHelperPopulator : MonoBehaviour
{
	[SerializeField] private UberButton m_setHelperButton = null;
	[SerializeField] private Text       m_setHelperText   = null;

	private MonsterDefinition m_monster;

	private void OnEnable()
	{
		m_setHelperButton.Button.onClick.AddListener(OnHelperButtonPressed);
		m_setHelperButton.gameObject.SetActive(NUF.HelperEnabled());
	}

	private void OnDisable()
	{
		m_setHelperButton.Button.onClick.RemoveListener(OnHelperButtonPressed);
	}

	public void Populate(MonsterDefinition monster)
	{
		m_monster = monster;

		// The button state and label come from comparing this monster with the helper held in
		// PlayerState's inventory.
		bool isHelperMonster = m_monster.Equals(Singleton<PlayerState>.Instance.Inventory.HelperMonster);
		m_setHelperButton.ButtonState = isHelperMonster ? ButtonType.Off : ButtonType.CTA;
		m_setHelperText.SetText(isHelperMonster ? "SELECTED_AS_HELPER" :  "SET_AS_FRIEND_HELPER");
	}
	
	private void OnHelperButtonPressed()
	{
		StartCoroutine(SetHelperRequest());
	}
	
	private IEnumerator SetHelperRequest()
	{
		SceneSingleton<RequestBlockerScreen>.Instance.Show();
		m_setHelperButton.ShowLoading();

		Requests.FriendHelperSet request = Requests.Friend.SetFriendHelper(m_monster.Identifier);
		yield return request;

		// The spinner and blocker are cleared before the result is checked, so both the success
		// and the error path leave them hidden.
		m_setHelperButton.HideLoading();		
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		if (request.IsSuccessful)
		{
			// Calling Populate again re-reads the helper from PlayerState, so the button follows
			// whatever the inventory now holds.
			Populate(m_monster);
		}
		else
		{
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
		}
	}
}
