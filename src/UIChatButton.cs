/*
 * Shows the chat toggle buttons only while the chat manager is connected, and swaps between the
 * full chat view and the preview when the player expands or collapses the chat.
 */
using UnityEngine;

public class UIChatButton : MonoBehaviour
{
    public GameObject ButtonContainer;
    public GameObject ButtonExpand;
    public GameObject ButtonCollapse;
    public UIChatView ChatView;
    public UIChatPreview ChatPreview;
    ChatManager m_chatManager;

    void Awake()
    {
        m_chatManager = MelriLor.Core.Singleton<ChatManager>.Instance;
        m_chatManager.ConnectionStateChanged += OnConnectionStateChanged;
        // The current state is applied at once, because the event reports only later changes.
        Refresh(m_chatManager.ConnectionState);
    }

    void OnDestroy()
	{
        // Unsubscribes only if Awake got as far as storing the manager.
        if (m_chatManager != null)
		{
            m_chatManager.ConnectionStateChanged -= OnConnectionStateChanged;
        }
	}

    void Refresh(ChatManager.State state)
    {
        ButtonContainer.SetActive(state == ChatManager.State.Connected);
        // On disconnect the buttons return to the collapsed look, so Expand is available on the
        // next connect; the view and preview are left as they are.
        if (state == ChatManager.State.Disconnected)
        {
            ButtonExpand.SetActive(true);
            ButtonCollapse.SetActive(false);
        }
    }

    void OnConnectionStateChanged(ChatManager.State state)
    {
        Refresh(state);
    }

    public void Expand()
    {
        ButtonExpand.SetActive(false);
        ButtonCollapse.SetActive(true);
        ChatView.gameObject.SetActive(true);
        ChatPreview.gameObject.SetActive(false);
    }

    public void Collapse()
    {
        ButtonExpand.SetActive(true);
        ButtonCollapse.SetActive(false);
        ChatView.gameObject.SetActive(false);
        ChatPreview.gameObject.SetActive(true);
    }
}
