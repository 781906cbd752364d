using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tracks the current page, 1-based, for a list of items and shows "current / total" with left and
/// right arrows.
/// </summary>
public class PagingPopulator : MonoBehaviour
{
    [SerializeField]
    private Text m_pagingText;

    [SerializeField]
    private GameObject m_pagingObject;

    [SerializeField]
    private GameObject m_pageLeftButton;
    
    [SerializeField]
    private GameObject m_pageRightButton;

    /// <summary>
    /// Pages start at 1. Page 0 would give a negative FirstItemIndex.
    /// </summary>
    private int m_currentPage = 1;
    private int m_numberOfPages = 1;
    private int m_totalItems = 0;

    private int m_firstItemIndex;
    private int m_lastItemIndex;

    protected void OnEnable()
    {
        // Registered only while enabled, so swipes reach only visible pagers.
        SceneSingleton<SwipePagingSingleton>.Instance.AddPagingPopulator(this);
    }

    protected void OnDisable()
    {
        SceneSingleton<SwipePagingSingleton>.Instance.RemovePagingPopulator(this);
    }

    public int MaxItemsOnScreen { get; set; }

    public int TotalItems
    {
        get
        {
            return this.m_totalItems;
        }

        set
        {
            this.m_totalItems = value;
            this.DetermineMaxPages();
        }
    }

    public int FirstItemIndex
    {
        get
        {
            // Example: page 3 with 6 per page starts at index 12.
            return (this.m_currentPage - 1) * this.MaxItemsOnScreen;
        }
    }

    public int LastItemIndex
    {
        get
        {
            // The exclusive end, clamped to the total. For example, 14 items on page 3 gives 14.
            return Mathf.Min((this.FirstItemIndex + this.MaxItemsOnScreen), this.TotalItems);
        }
    }

    public int CurrentPage
    {
        get
        {
            return this.m_currentPage;
        }

        set
        {
            // Not clamped, and no event is raised; the caller must keep it within 1..page count.
            this.m_currentPage = value;
        }
    }

    /// <summary>
    /// Notification event for page change
    /// </summary>
    public event System.Action PageChanged = delegate { };

    /// <summary>
    /// Reset the current page to the first page
    /// </summary>
    public void Reset()
    {
        // Raises no PageChanged and does not redraw; call Refresh afterwards.
        m_currentPage = 1;
    }

    /// <summary>
    /// Public refresh of the paging control
    /// </summary>
    public void Refresh()
    {
        DetermineMaxPages();
        UpdatePagingUI();
    }

    /// <summary>
    /// Determine the maximum amount of pages available for the message list
    /// </summary>
    public void DetermineMaxPages()
    {
        // always try to determine the number of pages available
        if (TotalItems > 0 && TotalItems > MaxItemsOnScreen)
        {
            // Example: 13 items at 6 per page gives 2.17, rounded up to 3 pages. Zero items, or
            // items that fit on one page, always give 1.
            float result = (float)TotalItems / (float)MaxItemsOnScreen;
            m_numberOfPages = Mathf.CeilToInt(result);
        }
        else
        {
            m_numberOfPages = 1;
        }
    }

    /// <summary>
    /// Event handler page left
    /// </summary>
    public void OnPageLeft()
    {
        // The current page is not clamped when the total shrinks, so it can be greater than the
        // page count.
        if (m_numberOfPages > 1 && m_currentPage > 1)
        {
            m_currentPage = Mathf.Max(1, m_currentPage - 1);
            UpdatePagingUI();
            PageChanged();
        }
    }

    /// <summary>
    /// Event handler page right
    /// </summary>
    public void OnPageRight()
    {
        if (m_numberOfPages > 1 && m_currentPage < m_numberOfPages)
        {
            m_currentPage = Mathf.Min(m_numberOfPages, m_currentPage + 1);
            UpdatePagingUI();
            PageChanged();
        }
    }

    /// <summary>
    /// Update the visual elements of the paging system
    /// </summary>
    private void UpdatePagingUI()
    {
        // this only handles paging text and bounds controls for the paging
        // this does not handle, toggles list of appropriate controls as that is optional

        m_pagingText.text = string.Format("{0} / {1}", m_currentPage, m_numberOfPages);
        // With a single page, the arrows and label are all hidden.
        if (m_numberOfPages > 1)
        {
            // page left button visibility only appears if we are not on the first page
            m_pageLeftButton.SetActive(m_currentPage > 1);

            // page right button visibility only appears if we are not on the last page
            m_pageRightButton.SetActive(m_currentPage < m_numberOfPages);

            // display all paging information
            m_pagingText.gameObject.SetActive(true);
            // The paging container is optional in the scene.
            if (m_pagingObject != null)
            {
                m_pagingObject.SetActive(true);
            }
        }
        else
        {
            // if there is only 1 page then we don't need to display any ui, hence fallthrough
            m_pageLeftButton.SetActive(false);
            m_pageRightButton.SetActive(false);

            m_pagingText.gameObject.SetActive(false);
            if (m_pagingObject != null)
            {
                m_pagingObject.SetActive(false);
            }
        }
    }
}
