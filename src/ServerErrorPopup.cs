/*
 * Shows a persistent error panel for a failed server request and returns the app to loading when
 * closed. Awake stores the instance in a static field and keeps it across scene loads. Show
 * chooses the message and the tracked code from the request status, and UIClose starts loading,
 * resets the window flow and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MelriLor.Core;

public class ServerErrorPopup : MonoBehaviour
{
    private static ServerErrorPopup m_instance;

    public static ServerErrorPopup Instance
    {
        get { return m_instance; }
    }

    public static bool Exists
    {
        get { return m_instance != null; }
    }

    public GraphicRaycaster UIRaycaster;
    public GameObject BasePanel;
    public Text Message;

    void Awake()
    {
        // The last instance to wake replaces any earlier one.
        m_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Show(Request request)
    {
        UIRaycaster.enabled = true;
        BasePanel.SetActive(true);

        // Example: a server error of 1001 shows and tracks that code; 1000 or below shows and
        // tracks the HTTP status instead.
        if ((int)request.Status.MMServerError > 1000)
        {
            Message.text = string.Format("Error code: {0} \n{1}", request.Status.MMServerError, request.Status.Description);
            Tracking.TrackRequestError((int)request.Status.MMServerError);
        }
        else
        {
            Message.text = string.Format("HTTP error: {0} \n{1}", request.Status.HttpStatusCode, request.Status.Description);
            Tracking.TrackRequestError(request.Status.HttpStatusCode);
        }
    }

    public void UIClose()
    {
        // Loading and the flow reset start before the panel and its raycaster are turned off.
        SceneSingleton<BootLoader>.Instance.Loading();
        Singleton<WindowFlow>.Instance.Reset();
        BasePanel.SetActive(false);
        UIRaycaster.enabled = false;
    }
}
