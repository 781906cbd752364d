/*
 * Shows a yes/no alliance popup whose texts, button styles, timer and free marker all come from an
 * AllianceGenericPopupContext, and records the user's answer back into that same context. Open
 * stores the context and configures the widgets, and each click handler writes UserChoice before
 * closing. The caller keeps the context and reads UserChoice once the popup is gone.
 */
using MM.Online;
using MelriLor;
using UnityEngine;

public class AllianceGenericPopup : Popup<AllianceGenericPopupContext> {

  private AllianceGenericPopupContext m_context;

  [SerializeField]
  private LocalizeTextBase m_yesButtonText;
  [SerializeField]
  private LocalizeTextBase m_noButtonText;
  [SerializeField]
  private LocalizeTextBase m_bodyText;
  [SerializeField]
  private LocalizeTextBase m_titleText;

  [SerializeField]
  private GameObject m_timerRoot;

  [SerializeField]
  private UberButton m_yesButton;
  [SerializeField]
  private UberButton m_noButton;


  [SerializeField]
  private GameObject m_freeNode;

  #region public methods

  /// <summary>
  /// Keeps the context so the click handlers can write the answer into it. Always reports success.
  /// </summary>
  public override bool Open( AllianceGenericPopupContext context ) {
    m_context = context;

    m_timerRoot.SetActive( context.ShowTimer );

    m_yesButtonText.SetKey( context.YesButtonTextKey );
    m_noButtonText.SetKey( context.NoButtonTextKey );
    m_bodyText.SetKey( context.BodyKey );
    m_titleText.SetKey( context.TitleKey );

    m_yesButton.ButtonState = context.YesButtonType;
    m_noButton.ButtonState = context.NoButtonType;

    // The free marker appears only when YesButtonDetails is Free, so the default Default hides it.
    m_freeNode.SetActive( context.YesButtonDetails == AllianceGenericPopupContext.ButtonDetails.Free );

    return true;
  }

  public void OnClickYes() {
    // UserChoice is set before Close, so anything reacting to the close already sees the answer.
    m_context.UserChoice = AllianceGenericPopupContext.Result.Yes;
    Close();
  }

  public void OnClickNo() {
    m_context.UserChoice = AllianceGenericPopupContext.Result.No;
    Close();
  }

  #endregion
}


public class AllianceGenericPopupContext {
  #region enums

  public enum Result {
    Yes,
    No,
    Undetermined,
  }

  public enum ButtonDetails {
    Free,
    Default,
  }

  #endregion

  #region public properties

  public string TitleKey { get; set; }
  public string BodyKey { get; set; }

  public bool ShowTimer { get; set; }

  public string NoButtonTextKey { get; set; }
  public string YesButtonTextKey { get; set; }

  public ButtonType NoButtonType { get; set; }
  public ButtonType YesButtonType { get; set; }

  public ButtonDetails YesButtonDetails { get; set; }
  public Result UserChoice { get; set; }
  #endregion

  #region object creation

  /// <summary>
  /// UserChoice starts as Undetermined, so a popup closed without either click reports neither Yes
  /// nor No.
  /// </summary>
  public AllianceGenericPopupContext() {
    NoButtonType = ButtonType.Normal;
    YesButtonType = ButtonType.Normal;
    UserChoice = Result.Undetermined;
    YesButtonDetails = ButtonDetails.Default;
  }

  #endregion
}
