/*
 * Turns pointer events from the child BoardEventSystem into a press-and-release state machine over
 * gems and reports each change, with the gem involved, through OnBoardInputChanged. Pressing or
 * dragging onto a gem presses it, releasing over a real cell selects it, and leaving the board
 * clears everything. Null-space cells never become the selected gem.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Board))]
public class BoardInput : MonoBehaviour
{
    public enum State
    {
        GemPressed,
        GemSelected,
        None
    }

    public System.Action<State, Gem> OnBoardInputChanged;
    private BoardEventSystem m_boardEvents;
    private Board m_board;
    private Gem m_selectedGem;
    private bool m_pointerDown = false;
    private State m_currentState = State.None;

    public BoardEventSystem BoardEvents { get { return m_boardEvents; } }
    public State CurrentInputState
    {
        get
        {
            return m_currentState;
        }
        // Every assignment raises the event, even for an unchanged state; the None state set on
        // exit goes out with a null gem.
        private set
        {
            m_currentState = value;
            if (OnBoardInputChanged != null)
                OnBoardInputChanged(m_currentState, m_selectedGem);
        }
    }

    void Awake()
    {
        m_board = GetComponent<Board>();
        m_boardEvents = GetComponentInChildren<BoardEventSystem>();
    }

    private void OnEnable()
    {
        m_boardEvents.OnPointerDown += OnBoardInputDown;
        m_boardEvents.OnPointerEnter += OnBoardInputEnter;
        m_boardEvents.OnPointerUp += OnBoardInputUp;
        m_boardEvents.OnPointerExit += OnBoardInputExit;
    }

    private void OnDisable()
    {
        m_boardEvents.OnPointerDown -= OnBoardInputDown;
        m_boardEvents.OnPointerEnter -= OnBoardInputEnter;
        m_boardEvents.OnPointerUp -= OnBoardInputUp;
        m_boardEvents.OnPointerExit -= OnBoardInputExit;
    }

    void OnBoardInputDown(Gem gem)
    {
        if (gem == null)
        {
            return;
        }

        // Recorded before the null-space check, so dragging from an empty cell onto a real gem
        // still presses that gem.
        m_pointerDown = true;
        if (SceneSingleton<BoardLayouts>.Instance.IsNullSpace(gem.Column, gem.Row)) {
            return;
        }

        m_selectedGem = gem;
        CurrentInputState = State.GemPressed;
    }

    void OnBoardInputEnter(Gem gem)
    {
        if (SceneSingleton<BoardLayouts>.Instance.IsNullSpace(gem.Column, gem.Row)) {
            return;
        }

        // With the pointer held, the press follows each gem entered.
        if (m_pointerDown)
        {
            m_selectedGem = gem;
            CurrentInputState = State.GemPressed;
        }
    }

    void OnBoardInputUp(Gem gem)
    {
        m_pointerDown = false;
        if (SceneSingleton<BoardLayouts>.Instance.IsNullSpace(gem.Column, gem.Row)) {
            return;
        }

        
        // Selects the last pressed gem; after leaving the board there is none, since exit clears
        // it.
        if (m_selectedGem)
            CurrentInputState = State.GemSelected;
    }

    void OnBoardInputExit(Gem gem)
    {
        m_selectedGem = null;
        CurrentInputState = State.None;
    }
}
