/*
 * Lets a player without an alliance create one, join a random one, or open the search. A random
 * join shows a blocker and calls the server. When no alliance is found, the player is offered a
 * free creation, flagged through AllianceCreateContext.CreateFree, before the AllianceCreate
 * window opens. Any other error goes to the generic request popup.
 */
using System.Collections;
using UnityEngine;
using MelriLor.Core;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Requests;

public class AllianceJoinScreen : MonoBehaviour
{
	public GameObject CreatePopup;
	public Toggle InviteToggle;
	public Text NameField;
	public Text DescriptionField;
	public Dropdown FactionSelect;
	public UberButton m_joinButton;

	private void OnEnable()
	{
		CreatePopup.SetActive(false);
	}

	/// <summary>
	/// The button path always clears CreateFree, unlike the free offer in JoinAlliance.
	/// </summary>
	public void CreateAllianceButtonPressed()
	{
		AllianceCreateContext.Instance.CreateFree = false;
		WindowFlow.Instance.Trigger("AllianceCreate");
	}

	public void SubmitAllianceCreate()
	{
		StartCoroutine(CreateAlliance());
	}

	public void SubmitBackButtonPressed()
	{
		CreatePopup.SetActive(false);
	}

	public void JoinRandomAlliance()
	{
		StartCoroutine(JoinAlliance());
	}

	private IEnumerator JoinAlliance()
	{
		m_joinButton.ShowLoading();
		RequestBlockerScreen.Instance.Show();
		var request = AllianceRequest.JoinRandomAllianceRequest();
		yield return request;

		RequestBlockerScreen.Instance.Hide();

		if (request.IsSuccessful)
		{
			WindowFlow.Instance.Trigger("AllianceJoined");
		}
		else
		{
			// Only the no-alliance error gets the custom popup with a free create option.
			if (request.Status.MMServerError == Error.AllianceNoneFound)
			{
				var context = new ErrorContext(
					Localization.Instance.Translate("NO_ALLIANCE_FOUND_BODY"),
					"SYN_CREATE",
					"LATER",
					ButtonType.CTP,
					ButtonType.Normal,
					"NO_ALLIANCE_FOUND_TITLE",
					ErrorContext.ButtonDetails.Free);

				yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);

				// A Negative result marks the creation as free before the create window opens.
				if (context.Result == ErrorPopup.Result.Negative)
				{
					AllianceCreateContext.Instance.CreateFree = true;
					WindowFlow.Instance.Trigger("AllianceCreate");
				}
			}
			else
			{
				yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
			}			
		}

		// Reached after every outcome, including after the error popup closes.
		m_joinButton.HideLoading();

	}

	/// <summary>
	/// The faction comes from the dropdown index cast to FactionType, so the dropdown order must
	/// follow the enum order. SubmitAllianceCreate uses the default, so free stays false.
	/// </summary>
	private IEnumerator CreateAlliance(bool free = false)
	{
        var name = NameField.text;
        var desc = DescriptionField.text;
		var inviteOn = InviteToggle.isOn;
		var factionType = (FactionType)FactionSelect.value;

		var spinner = PopupManager.CreateLoadingSpinner();
		var request = AllianceRequest.CreateNewAlliance(name, factionType, desc, inviteOn, free);
		yield return request;


		Destroy(spinner);

		if (request.IsSuccessful)
		{
			WindowFlow.Instance.Trigger("AllianceHub");
		}
		else
		{
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
		}

	}

	public void FindAlliancePressed()
	{
	}

	public void SearchAlliancePressed()
	{
        WindowFlow.Instance.Trigger("AllianceSearch");
    }
}
