using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.UI;

// this is the class that populates the inbox
// we may have 0 items in this.  This class will handle the paging
public class InboxScreen : Window, IShowable
{
    /// <summary>
    /// Instantiated inbox prefab
    /// </summary>
    [SerializeField]
    private GameObject m_inboxItemPrefab;
    
    /// <summary>
    /// Parent object where to place the instantiated inbox object
    /// </summary>
    [SerializeField]
    private GameObject m_inboxItemsParent;

    /// <summary>
    /// Object to appear when there are no messages
    /// </summary>
    [SerializeField]
    private GameObject m_emptyInbox;

    /// <summary>
    /// Paging populator instance
    /// </summary>
    [SerializeField]
    private PagingPopulator m_paging;

    /// <summary>
    /// Defines the max amount of items to display per page
    /// </summary>
    [SerializeField]
    private int MaxInboxItemsPerPage = 6;


    /// <summary>
    /// Holds the instantiated inbox items in the visible page
    /// </summary>
    private List<InboxItem> m_inboxItems = new List<InboxItem>(16);


    /// <summary>
    /// Setup and display inbox screen
    /// </summary>
    public void Show()
    {
        // Must be set before TotalItems, because the page count divides by it.
        m_paging.MaxItemsOnScreen = MaxInboxItemsPerPage;
        // Removed again in UIOnClose. If Show runs twice without a close, the handler is added
        // twice.
        m_paging.PageChanged += OnPageChanged;

        ClearInboxItems();
        RefreshUI();
    }

    /// <summary>
    /// Handles refresh of UI when any state changes
    /// </summary>
    private void RefreshUI()
    {
        // Inbox refresh and paging refresh from view activation
        var messages = PlayerState.Instance.Inbox.Messages;
        var messageCount = messages.Count;
        // Setting this also recomputes the page count.
        m_paging.TotalItems = messageCount;

        // Show the empty area when there are no messages
        m_emptyInbox.SetActive(messageCount == 0);

        // The range covers only the current page. Example: page 2 with 6 per page and 8 messages
        // gives indices 6 and 7.
        for (var i = m_paging.FirstItemIndex; i < m_paging.LastItemIndex; i++)
        {
            // Hidden messages still count toward the page range, so a page can show fewer than the
            // maximum.
            var message = messages[i];

            // When the message is to be hidden (e.g viral notifications)
            if (message.HideMessage)
                continue;

            GameObject newObject = Instantiate(m_inboxItemPrefab);
            newObject.transform.SetParent(m_inboxItemsParent.transform, false);

            InboxItem item = newObject.GetComponent<InboxItem>();
            // Unsubscribed in ClearInboxItems before the object is destroyed.
            item.MessageRead += OnMessageRead;
            item.Populate(message);

            m_inboxItems.Add(item);
        }

        // Redraws the page label and arrows after TotalItems changes.
        m_paging.Refresh();
    }

    /// <summary>
    /// Handler when the player requests to close the inbox
    /// </summary>
    public void UIOnClose()
    {
        // Unsubscribing here stops a closed screen from rebuilding on page swipes.
        m_paging.PageChanged -= OnPageChanged;

        // Save out the list of all the message we've read
        MelriLor.Core.Singleton<PlayerState>.Instance.Inbox.SaveReadMessages();

        // Read flags are saved before leaving.
        this.WindowFlow.Trigger("Back");
    }

    /// <summary>
    /// Destroys all the inbox item objects instantiated
    /// </summary>
    public void ClearInboxItems()
    {
        for (var i = 0; i < m_inboxItems.Count; i++)
        {
            var item = m_inboxItems[i];
            // Skips entries already destroyed, which Unity treats as null.
            if (item != null)
            {
                var button = item.GetComponent<InboxItem>();
                button.MessageRead -= OnMessageRead;
                Destroy(item.gameObject);
            }
        }

        m_inboxItems.Clear();
    }

    /// <summary>
    /// Notifies when a different page is displayed from utilizing the paging controls
    /// </summary>
    private void OnPageChanged()
    {
        // Clear before rebuilding, so the previous page's items don't remain.
        ClearInboxItems();
        RefreshUI();
    }

    /// <summary>
    /// Notifies when a message is read from this view
    /// </summary>
    private void OnMessageRead(InboxItem item)
    {
        // If the message is to be hidden then we remove it from the list and destroy the object
        if (item.Message.HideMessage)
        {
            // Removed from the list so that ClearInboxItems does not touch a destroyed object.
            m_inboxItems.Remove(item);
            Destroy(item.gameObject);
        }
    }
}
