/*
 * Exposes the last awakened instance globally. ShowWarningPopup instantiates the template under
 * the manager, opens it with the data and adds the OK listener. The static CreateLoadingSpinner
 * relies on Instance being set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MM;

public class PopupManager : MonoBehaviour
{
    public static PopupManager Instance;
    public WarningPopup PopupTemplate;
    public GameObject LoadingSpinnerTemplate;
    private GameObject m_spinner;

    private List< Popup > m_popups = new List< Popup >();

    private void Awake()
    {
        // The most recently awakened manager replaces any earlier one.
        Instance = this;
    }

    public void ShowWarningPopup( WarningData data, UnityAction onOkPressed = null )
    {
        var popup = Instantiate( PopupTemplate );
        popup.transform.SetParent( transform, false );
        popup.Open( data );
        popup.ButtonOk.onClick.AddListener( onOkPressed );
    }

    public static GameObject CreateLoadingSpinner( Transform parent = null )
    {
        var spinner = Instantiate( Instance.LoadingSpinnerTemplate );
        // A null parent places the spinner under the manager.
        spinner.transform.SetParent( parent == null ? Instance.transform : parent, false );
        spinner.SetActive( true );
        return spinner;
    }
}
