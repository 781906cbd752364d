/*
 * Shows a warning message built from a WarningData. Open sets the info text, the button label and
 * whether the warning symbol shows. Either the OK button or the close button destroys the popup's
 * GameObject.
 */
using UnityEngine.UI;
using UnityEngine;

public class WarningData
{
    /// <summary>
    /// The values are fixed once built and are read by WarningPopup.Open.
    /// </summary>
    public WarningData(string infoText, string buttonText, bool showWarningSymbol)
    {
        Text = infoText;
        ButtonText = buttonText;
        ShowWarning = showWarningSymbol;
    }

    public string Text { get; private set; }
    public string ButtonText { get; private set; }

    public bool ShowWarning { get; private set; }
}

public class WarningPopup : Popup<WarningData>
{
    [SerializeField]
    private Button m_buttonOk = null;

    [SerializeField]
    private Button m_buttonClose = null;

    [SerializeField]
    private Text m_infoText = null;

    [SerializeField]
    private Text m_buttonText = null;

    [SerializeField]
    private GameObject m_warningSymbol = null;

    private System.Action m_onOkPressed;

    /// <summary>
    /// Exposed so callers can attach their own click handlers to the OK button.
    /// </summary>
    public Button ButtonOk
    {
        get
        {
            return m_buttonOk;
        }
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable, so re-enabling does not register them
    /// twice.
    /// </summary>
    private void OnEnable()
    {
        m_buttonOk.onClick.AddListener(OnOkPressed);
        m_buttonClose.onClick.AddListener(OnClosePressed);
    }

    private void OnDisable()
    {
        m_buttonOk.onClick.RemoveListener(OnOkPressed);
        m_buttonClose.onClick.RemoveListener(OnClosePressed);
    }

    public override bool Open(WarningData data)
    {
        m_warningSymbol.SetActive(data.ShowWarning);
        m_infoText.text = data.Text;
        m_buttonText.text = data.ButtonText;
        return true;
    }

    private void OnOkPressed()
    {
        Destroy(gameObject);
    }

    private void OnClosePressed()
    {
        Destroy(gameObject);
    }
}
