/*
 * Coordinates swipe paging in a scene. Paging targets are kept on a stack, so only the most
 * recently added one receives page events. Every enabled SwipePaging handler is listed so that all
 * of them can be reset together. OnSwipe listeners are told the direction before the top target
 * pages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SwipePagingSingleton : SceneSingleton<SwipePagingSingleton>
{
    public enum Direction
    {
        None,
        Left,
        Right
    }

    private Stack<PagingPopulator> m_pagingPopulators = new Stack<PagingPopulator>();
    public PagingPopulator TopPagingPopulator
    {
        get
        {
            // Stack.Peek throws on an empty stack, so callers check IsSwipeAvailable first.
            return m_pagingPopulators.Peek();
        }
    }

    private List<SwipePaging> m_swipeInputHandlers = new List<SwipePaging>();

    public Action<SwipePagingSingleton.Direction> OnSwipe;

    public bool IsSwipeAvailable
    {
        get
        {
            // Paging needs at least one target on the stack and NUF.PagingEnabled() to return
            // true.
            return (m_pagingPopulators.Count > 0 && NUF.PagingEnabled());
        }
    }

    public void OnPageLeft()
    {
        if(OnSwipe != null)
        {
            OnSwipe(Direction.Left);
        }

        TopPagingPopulator.OnPageLeft();
    }

    public void OnPageRight()
    {
        if (OnSwipe != null)
        {
            OnSwipe(Direction.Right);
        }

        TopPagingPopulator.OnPageRight();
    }

    public void InteruptAllSwipeHandlers()
    {
        for (int i = 0; i < m_swipeInputHandlers.Count; ++i)
        {
            m_swipeInputHandlers[i].Reset();
        }
    }

    public void AddSwipeHandler(SwipePaging handler)
    {
        // Duplicate registrations are ignored, so a handler added twice is listed once.
        if (!m_swipeInputHandlers.Exists(h => h == handler))
        {
            m_swipeInputHandlers.Add(handler);
        }
    }

    public void RemoveSwipeHandler(SwipePaging handler)
    {
        m_swipeInputHandlers.Remove(handler);
    }

    public void AddPagingPopulator(PagingPopulator pagingPopulator)
    {
        m_pagingPopulators.Push(pagingPopulator);
    }

    public void RemovePagingPopulator(PagingPopulator pagingPopulator)
    {
        m_pagingPopulators.Pop();
    }
}
