/*
 * ErrorContext holds what one alert shows: message or error, title key, button labels and styles,
 * optional toggle options and an image. It also receives the player's answer in Result.
 * ErrorPopup.Show accepts one context at a time, fills the UI and saves the back-button modal
 * lock. UIOnClose, wired to the buttons, writes Result, clears the context and restores that lock.
 * The ShowAndWait coroutines wait until Result leaves Unknown. ErrorPopupOptions reports the
 * ticked count to UpdateYesButton, which keeps Yes inactive until enough options are ticked.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

using MM;
using MM.Online;

using System.Collections;
using System.Text;

/// <summary>
/// Class to use when wanting alerts for the player, for example when an error occurs.
/// </summary>
public class ErrorContext
{
    public enum ButtonDetails
    {
        None,
        Free
    }

    public enum Response
    {
        Yes,
        No,
        Unknown
    }

    public static class OptionResult
    {
        public const Response Accept = Response.Yes, Reject = Response.No;
    }

    public static class Option
    {
        public const Response Option1 = Response.Yes;
    }

    public ErrorContext(
        ErrorInfo error, 
        string yes = "OK", 
        string no = null,
        ButtonType yesType = ButtonType.CTP,
        ButtonType noType = ButtonType.Normal,
        string titleKey = "ERROR" )
    {
        Error = error;
        Yes = yes;
        No = no;
        YesType = yesType;
        NoType = noType;
        TitleKey = titleKey;
    }
    
    public ErrorContext(
        RequestStatus status,
        string yes = "OK",
        string no = null,
        ButtonType yesType = ButtonType.CTP,
        ButtonType noType = ButtonType.Normal,
        string titleKey = "ERROR" )
    {
        // Check order: a FenbeLio error first, then known server errors above UnknownError other
        // than HTTPUnhandled, then UnknownError as a composed message, and everything else as an
        // "error - HTTP code" string.
        if( status.FenbeLioError != MelriLor.FenbeLio.Error.None )
        {
            Error = new ErrorInfo( status.FenbeLioError.ToString(), status.Description, true );
        }
        else if( status.MMServerError > MM.Online.Error.UnknownError && status.MMServerError != MM.Online.Error.HTTPUnhandled )
        {
            Error = new ErrorInfo( status.MMServerError.ToString(), status.Description, true );
        }
        else if( status.MMServerError == MM.Online.Error.UnknownError )
        {
            // This branch sets only OverrideString and leaves Error null, so PopulatePopup shows
            // the composed text.
            StringBuilder message = LocalizationUtils.SharedStringBuilder;
            message.Append( Localization.Instance.Translate( "SERVER_ERROR_GENERIC" ) );
            message.Append( "\n\n" );
            message.Append( status.Description );
            message.Append( "\n\n" );
            message.Append( Localization.Instance.Translate( "SERVER_ERROR_ADVICE" ) );
            OverrideString = message.ToString();
        }
        else
        {
            StringBuilder code = LocalizationUtils.SharedStringBuilder;
            code.AppendFormat( "{0} - {1}", status.MMServerError, status.HttpStatusCode );
            // Errors below UnknownError and HTTPUnhandled end here; for example HTTPUnhandled with
            // status 500 gives the code "HTTPUnhandled - 500", with the generic server error key
            // as description.
            Error = new ErrorInfo( code.ToString(), "SERVER_ERROR_GENERIC", true );
        }

        Yes = yes;
        No = no;
        YesType = yesType;
        NoType = noType;
        TitleKey = titleKey;
    }

    /// <summary>
    /// Only this constructor sets options, image, back-button permission or Yes details; the others
    /// leave Options null (options hidden), MinimumRequiredOptions 0 and AllowBackButton false.
    /// </summary>
    public ErrorContext(
        string overrideString,
        string yes = "OK",
        string no = null,
        ButtonType yesType = ButtonType.CTP,
        ButtonType noType = ButtonType.Normal,
        string titleKey = "ERROR",
        ButtonDetails yesDetails = ButtonDetails.None,
        bool allowBackButton = false, 
        ErrorPopupOptions.Option[] options = null,
        int minimumRequiredOptions = 0,
	    GameObjectResource imageResource = null)
    {
        OverrideString = overrideString;
        
        Yes = yes;
        No = no;
        YesType = yesType;
        NoType = noType;
        TitleKey = titleKey;
        YesDetails = yesDetails;
        AllowBackButton = allowBackButton;
        Options = options;
        MinimumRequiredOptions = minimumRequiredOptions;
        ImageResource = imageResource;
    }
    
    public MM.ErrorInfo Error { get; private set; }
    public string OverrideString { get; set; }

    public string Yes { get; private set; }
    public ButtonDetails YesDetails { get; private set; }

    public string No { get; private set; }
    public string TitleKey { get; private set; }

    public ButtonType YesType { get; private set; }
    public ButtonType NoType { get; private set; }

    public bool AllowBackButton { get; private set; }

    public ErrorPopupOptions.Option[] Options;
    public int MinimumRequiredOptions;

    /// <summary>
    /// Starts as Unknown; the waiting coroutines poll it until UIOnClose sets Yes or No.
    /// </summary>
    public Response Result = Response.Unknown;

    public GameObjectResource ImageResource;
}

public class ErrorPopup: SceneSingleton< ErrorPopup >
{
    public static class Result
    {
        public const ErrorContext.Response Confirm = ErrorContext.Response.Yes, Negative = ErrorContext.Response.Yes;
    }

    [SerializeField]
    public GameObject m_root;

    [SerializeField]
    private ErrorPopupOptions m_optionsContainer;

    [SerializeField]
    public LocalizeText m_title;

	[SerializeField]
	public SmartText m_message;

    [SerializeField]
    private GameObjectResourceLoader m_image;
    
    [SerializeField]
    public UberButton m_buttonNo;

    [SerializeField]
    public UberButton m_buttonYes;

    /// <summary>
    /// Non-null while a popup is showing; Show refuses a second context until UIOnClose clears it.
    /// </summary>
    ErrorContext m_context;
    int m_minimumOptionCounter;

    bool m_lastModelLockState;

    /// <summary>
    /// Returns false when another context is still showing, and the ShowAndWait callers then stop
    /// without waiting.
    /// </summary>
    public bool Show( ErrorContext context )
    {
        if( m_context != null )
        {
            return false;
        }

        m_context = context;
        // The earlier lock state is saved once per show, so UIOnClose can restore it.
        m_lastModelLockState = BackButtonHandler.Instance.ModalLock;
		
        PopulatePopup();
		m_root.SetActive( true );
        return true;
    }

    private void PopulatePopup()
    {
        // An empty OverrideString falls back to Error, so a context built without either cannot be
        // shown.
        string errorText = string.IsNullOrEmpty( m_context.OverrideString ) ? m_context.Error.GetDescriptionWithCode() : m_context.OverrideString;

		m_message.text = errorText;

        m_title.SetKey( m_context.TitleKey );

        // With no No label the back button is always locked; otherwise it is locked unless
        // AllowBackButton is set.
        if (string.IsNullOrEmpty(m_context.No))
        {
            m_buttonNo.gameObject.SetActive( false );
            BackButtonHandler.Instance.ModalLock = true;
        }
        else
        {
            m_buttonNo.gameObject.SetActive( true );
            m_buttonNo.GetComponentInChildren<LocalizeText>().Key = m_context.No;
            m_buttonNo.ButtonState = m_context.NoType;
            BackButtonHandler.Instance.ModalLock = !m_context.AllowBackButton;
        }

        m_buttonYes.GetComponentInChildren<LocalizeText>().Key = m_context.Yes;
        m_buttonYes.ButtonState = m_context.YesType;

        // The handler and the minimum are set before Populate because Populate ends by invoking
        // OnAnyToggleChanged with the starting count.
        m_optionsContainer.OnAnyToggleChanged += UpdateYesButton;
        m_minimumOptionCounter = m_context.MinimumRequiredOptions;

        m_optionsContainer.Populate(m_context.Options);

        if (m_context.ImageResource == null)
        {
            m_image.gameObject.SetActive( false );
        }
        else
        {
            m_image.gameObject.SetActive(true);
            m_image.Resource = m_context.ImageResource;
        }
    }

    /// <summary>
    /// A request without Status returns at once and shows nothing.
    /// </summary>
    public IEnumerator ShowAndWait(ServiceRequest request)
    {
        if( request.Status == null )
        {   
            yield break;
        }

        // auto generate error context based upon request warning level
        // if we get to this stage, something has gone wrong, i.e. either
        // the request failed because of a bug or some weirdness.
        ErrorContext context = new ErrorContext( request.Status );

        if ( !Show(context) )
        {
            yield break;
        }

        yield return new WaitWhile(() => { return context.Result == ErrorContext.Response.Unknown; } );
    }

    public void UpdateYesButton( int tickedOptions )
    {
        // Example: with a minimum of 2, one ticked option makes Yes inactive, and two restore the
        // context's Yes style.
        bool turnOn = tickedOptions >= m_minimumOptionCounter;
        if ( turnOn )
        {
            m_buttonYes.ButtonState = m_context.YesType;
        }
        else
        {
            m_buttonYes.ButtonState = ButtonType.Inactive;
        }
    }

    public IEnumerator ShowAndWait( ErrorContext context )
    {
        if ( !Show( context ) )
        {
            yield break;
        }

        yield return new WaitWhile( () => { return context.Result == ErrorContext.Response.Unknown; } );
    }

    public IEnumerator ShowAndWaitWithAction( ErrorContext context, System.Func<bool> action )
    {
        if ( !Show( context ) )
        {
            yield break;
        }

        // Checks once per frame end; when action returns true the popup is refilled from the same
        // context, so changed text or buttons appear.
        while( context.Result == ErrorContext.Response.Unknown )
        {
            yield return new WaitForEndOfFrame();

            if ( action() )
            {
                PopulatePopup();
            }
        }
    }
    // Called via a button
    public void UIOnClose( int result )
    {
        // A result of 0 means No and any other value means Yes; clearing m_context lets the next
        // Show through.
        m_context.Result = result == 0 ? ErrorContext.Response.No : ErrorContext.Response.Yes;
        m_context = null;
        m_buttonNo.ButtonState = ButtonType.Inactive;
        m_buttonYes.ButtonState = ButtonType.Inactive;
        BackButtonHandler.Instance.ModalLock = m_lastModelLockState;
        m_root.SetActive( false );
    }
}
