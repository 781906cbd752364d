/*
 * Displays one announcement message in the chat and exposes it through IChatBox, whose GetIndex is
 * what the chat view compares to decide which messages still need boxes.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIChatAnnouncement : MonoBehaviour, IChatBox
{
    public Text MessageText;
    public ChatAnnouncementMessage Message { get; private set; }

    public void Init(ChatAnnouncementMessage message)
    {
        Message = message;
        MessageText.text = message.Announcement;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public int GetIndex()
    {
        return Message.Index;
    }
}
