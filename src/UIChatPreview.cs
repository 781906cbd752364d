/*
 * Shows the newest chat text messages in a fixed set of preview rows, or a status line when there
 * are no messages. While enabled it subscribes to chat updates and connection changes, and it
 * refreshes the rows on each update and on connect. A disconnect or a connecting state hides the
 * rows, and the spinner is shown only while connecting.
 */
using System.Collections.Generic;
using MM.Online.Models;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIChatPreview : MonoBehaviour
{
    /// <summary>
    /// Each preview line is cut to this many characters after it is formatted.
    /// </summary>
    public int MaxChars;
    public GameObject Preview;
    public Text Status;
    public GameObject Spinner;
    public List<UIChatPreviewItem> Items;
    ChatManager m_chatManager;

    void OnEnable()
    {
        m_chatManager = MelriLor.Core.Singleton<ChatManager>.Instance;
        m_chatManager.ChatUpdated += DisplayLastMessages;
        m_chatManager.ConnectionStateChanged += OnConnectionStateChanged;
        DisplayLastMessages();
    }

    void OnDisable()
    {
        // Unsubscribes only while the manager singleton still exists.
        if (MelriLor.Core.Singleton<ChatManager>.Exists)
        {
            m_chatManager.ChatUpdated -= DisplayLastMessages;
            m_chatManager.ConnectionStateChanged -= OnConnectionStateChanged;
        }
    }

    void DisplayLastMessages()
    {
        float keyboardHeight = GetKeyboardHeight();
        // Every row is hidden first, and only the rows filled below are shown again.
        Items.ForEach(item => item.Root.SetActive(false));
        if (m_chatManager.AllMessages.Count > 0)
        {
            int index = 0;
            // Walks from newest to oldest, so Items[0] gets the latest text message; messages that
            // are not text are skipped without using a row.
            for (int i = m_chatManager.AllMessages.Count - 1; i >= 0; i--)
            {
                IChatMessage message = m_chatManager.AllMessages[i];
                ChatTextMessage textMessage = message as ChatTextMessage;
                if (textMessage != null)
                {
                    Status.text = string.Empty;
                    Preview.SetActive(true);
                    string textUser = string.Format ("<c=#FFBE32FF>{0}</c>", textMessage.UserAlias);
                    bool isVip = false;
                    var allianceMember = MelriLor.Core.Singleton<PlayerState>.Instance.Alliance.GetMemberWithID (textMessage.UserID);
                    if (allianceMember != null) {
                        isVip = allianceMember.VIP;
                    }
                    // VIP senders get an inline image tag after the coloured alias; the rank and
                    // the message follow in both forms.
                    string format = isVip ? "[{0}<img=vip/>- {1}] {2}"  : "[{0} - {1}] {2}";
                    Items[index].Root.SetActive(true);
                    Items[index].Text.text = string.Format (format, textUser, textMessage.AllianceRank, textMessage.Message)
                        .Truncate(MaxChars);
                    index++;
                    // Stops once every row is filled, so three rows show only the three newest
                    // text messages.
                    if (index == Items.Count)
                    {
                        break;
                    }
                }
            }
        }
        else if (MelriLor.Core.Singleton<PlayerState>.Instance.Alliance.Alliance == null)
        {
            Preview.SetActive(false);
            Status.text = Localization.Instance.Translate("JOIN_SYNDICATE");
        }
        else
        {
            Preview.SetActive(false);
            Status.text = Localization.Instance.Translate("PRESS_TO_START_CHAT");
        }
    }

    void OnConnectionStateChanged(ChatManager.State state)
    {
        Spinner.SetActive(state == ChatManager.State.Connecting);
        switch (state)
        {
            case ChatManager.State.Connected:
            DisplayLastMessages();
            break;

            case ChatManager.State.Disconnected:
            Preview.SetActive(false);
            Status.text = Localization.Instance.Translate("JOIN_SYNDICATE");
            break;

            case ChatManager.State.Connecting:
            Preview.SetActive(false);
            Status.text = string.Empty;
            break;
        }
    }

	/// <summary>
	/// Asks the Android view for its visible display frame and returns the screen height minus that
	/// frame's height; for example, 1920 minus 1200 visible gives 720.
	/// </summary>
	float GetKeyboardHeight()
	{
        Debug.Log("Android...");

        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject view = activity.Get<AndroidJavaObject>("mUnityPlayer").Call<AndroidJavaObject>("getView");
        using(AndroidJavaObject r = new AndroidJavaObject("android.graphics.Rect") ){
        view.Call("getWindowVisibleDisplayFrame",r);

        return Screen.height - r.Call<int>("height");
        }
        }
	}
}
