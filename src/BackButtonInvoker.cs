/*
 * While enabled, registers with BackButtonHandler so the back key clicks the assigned button;
 * disabling unregisters it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButtonInvoker : MonoBehaviour
{
    [SerializeField] private Button m_Button;

    void OnEnable()
    {
        BackButtonHandler.Instance.PushAction(OnBackButtonPressed);
    }

    void OnDisable()
    {
        BackButtonHandler.Instance.PopAction(OnBackButtonPressed);
    }

    void OnBackButtonPressed()
    {
        m_Button.onClick.Invoke();
    }
}
