/*
 * Drives the alliance creation screen, where the player names the alliance through a text popup
 * and picks a banner that sets the faction. The Create button turns into a call-to-action only
 * once there is a non-empty name and a banner choice, as CheckValid decides after each change.
 * Pressing it routes to the store when the price needs premium currency the player can't afford.
 * Otherwise it sends a create request with the name, faction and the free flag from
 * AllianceCreateContext, then goes to the alliance hub on success or shows an error popup on
 * failure.
 */
using System.Collections;
using MM.Online;
using MM.Online.Requests;
using Definitions;
using MelriLor.Core;

using UnityEngine;
using UnityEngine.UI;

public class AllianceCreateScreen : MonoBehaviour 
{	
	[SerializeField] private GameObject m_setName = null;
	[SerializeField] private GameObject m_editName = null;
	[SerializeField] private GameObject m_createButton = null;

	[SerializeField] private UberButton m_createUberButton = null;

	[SerializeField] private Text m_nameTextField = null;
	
	[SerializeField] private Animator m_animator = null;
    [SerializeField] private ButtonPricingPopulator m_buttonPricing;

    private string m_allianceName = string.Empty;

    /// <summary>
    /// Stays false until OnBannerSelected runs, so the default faction alone never makes the form
    /// valid.
    /// </summary>
    private bool bannerSet;
	private FactionType factionType;
	
	private void OnEnable ()
	{
		// Reset on every open so a previous attempt's name and banner don't carry over.
		factionType = MM.Online.FactionType.Red;
		bannerSet = false;
		
		m_allianceName = string.Empty;

        PricingDatabase pricing = PricingDatabase.Instance;
        PricingDefinition nonPremuimPricingDefinition = pricing.GetDefinition("alliance_create_obsidian");
        PricingDefinition premuimPricingDefinition = pricing.GetDefinition("alliance_create_free");
        
        // A free creation sets the price quantity to 0, a paid one to 1.
        if (AllianceCreateContext.Instance.CreateFree)
        {
            m_buttonPricing.PriceQuantity = 0;
        }
        else
        {
            m_buttonPricing.PriceQuantity = 1;
        }

        // The name was just cleared, so this leaves the button inactive.
        CheckValid ();
	}

    private void OnDisable()
    {
    }
    
	public void OnSetNameClicked()
	{
		StartCoroutine (LaunchTextPopup ());
	}
	
	public void OnEditNameClicked()
	{
		StartCoroutine (LaunchTextPopup ());
	}
	
	public void OnCreateClicked()
	{
	    // Only an unaffordable premium price diverts to the store; in every other case the create
	    // request is sent.
	    if (m_buttonPricing.RequiresPremiumCurrency == true && m_buttonPricing.CanAfford == false)
	    {
	        StoreScreenContext context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
            Singleton<WindowFlow>.Instance.Trigger("Store", context); 
	    }
	    else
	    {
    	    StartCoroutine(this.CreateAlliance());	        
	    }
	}	
		
	private IEnumerator CreateAlliance()
	{
		string name = m_allianceName;
		string desc = string.Empty; 
		bool inviteOn  = false;
		FactionType faction =  factionType;

		m_createUberButton.ShowLoading ();

		// Shown for the whole request and hidden as soon as it returns, on success or failure.
		SceneSingleton<RequestBlockerScreen>.Instance.Show();
			
		CreateAllianceRequest request = AllianceRequest.CreateNewAlliance(name, faction, desc, inviteOn, AllianceCreateContext.Instance.CreateFree);
		// Yielding the request suspends the coroutine until the request completes.
		yield return request;

		SceneSingleton<RequestBlockerScreen>.Instance.Hide();
			
		if(request.IsSuccessful)
		{
			Singleton<WindowFlow>.Instance.Trigger("AllianceHub");		
		}
		else
		{
			// Waits for the error popup to close before the loading state is cleared below.
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait( request);
		}

		// Reached on both the success and failure paths.
		m_createUberButton.HideLoading ();
	}
	
	public void OnBackClicked()
	{
		Singleton<WindowFlow>.Instance.Trigger("AllianceJoin");
	}
	
	public void OnBannerSelected(int value)
	{
		bannerSet = true;
		// The int from the banner control is cast directly to FactionType, so its values must
		// match the enum's values.
		factionType = (FactionType)value;
		
		CheckValid();
	}
	
	private IEnumerator LaunchTextPopup()
	{
		// Pre-fills the current name so editing starts from it, and caps entry at 32 characters.
		var definition = new TextEntryDefinition {   title = "ALLIANCE", 
                                                     defaultText = m_allianceName, 
                                                     type = TextEntryPopup.LayoutType.Small, 
                                                     hasCancelButton = true, 
                                                     characterLimit = 32};
		TextEntryPopup textPopup = SceneSingleton<WindowManager>.Instance.ShowPopup<TextEntryDefinition>("TextEntry", definition) as TextEntryPopup;
		// Checked every frame until the popup reports it has closed.
		yield return new WaitUntil( () => textPopup.Closed);
	
		// A cancelled or invalid entry leaves the name and buttons untouched.
		if( textPopup.Valid)
		{
			var nameEntered = textPopup.GetText();
			SetName( nameEntered);
		}
	}
	
	private void SetName(string name)
	{
		m_allianceName = name;
		
		// Once a name exists, the set-name control is swapped for the edit-name control.
		m_setName.SetActive(false);
		m_editName.SetActive(true);
		
		m_nameTextField.text = m_allianceName;

		CheckValid();
	}
	
	private void CheckValid()
	{
		// Both a non-empty name and a chosen banner are needed.
		bool valid = !string.IsNullOrEmpty(m_allianceName) && bannerSet;

        if( valid == true)
        {
            m_createUberButton.ButtonState = ButtonType.CTA;
        }
        else
        {
            m_createUberButton.ButtonState = ButtonType.Inactive;
        }
	}
}
