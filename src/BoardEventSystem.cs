/*
 * Turns screen pointer positions into hits on board gems and relays gem pointer events to
 * subscribers. As a BaseRaycaster, Raycast runs for each pointer query from Unity's EventSystem.
 * It casts the pointer ray onto the board plane, converts the hit point into a board cell, and
 * reports the gem in that cell as the hit object. The OnGem* handlers then pass that gem's Gem
 * component to the public OnPointer* actions. Board, BoardView and the camera are resolved once in
 * Awake, so Awake must run before the first Raycast.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.EventSystems;

public class BoardEventSystem : BaseRaycaster, IGemEnter, IGemExit, IGemUp, IGemDown
{
    [SerializeField]
    private Camera m_camera;

    private RectTransform m_boardRect;
    private BoardView m_boardView;
    private Board m_board;

    /// <summary>
    /// Each hook starts as an empty lambda, so it can be invoked without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public Action<Gem> OnPointerDown = (Gem a) => { };
    public Action<Gem> OnPointerEnter = (Gem a) => { };
    public Action<Gem> OnPointerExit = (Gem a) => { };
    public Action<Gem> OnPointerUp = (Gem a) => { };

    protected override void Awake()
    {
        // Falls back to the main camera when none is assigned in the inspector, since eventCamera
        // and Raycast both depend on m_camera.
        if (!m_camera)
        {
            m_camera = Camera.main;
        }

        m_boardRect = GetComponent<RectTransform>();
        m_boardView = SceneSingleton<BoardView>.Instance;
        m_board = SceneSingleton<Board>.Instance;

        base.Awake();
    }

    public override Camera eventCamera
    {
        get { return m_camera; }
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        // No hits are reported while the board is locked or busy, so no gem receives pointer
        // events during that time.
        if (m_board.Locked || m_board.Busy)
        {
            return;
        }

        var boardWorldSpaceRect = m_board.GetBoardBounds();
        var boardWorldSpacePlane = m_board.GetBoardPlane();

        float distanceToPlane = 0f;
        Ray screenToWorldPointRay = m_camera.ScreenPointToRay(eventData.position);
        // The plane hit distance is the length along the ray where it meets the board plane. The
        // world point at that distance is then tested against the board's 2D bounds.
        boardWorldSpacePlane.Raycast(screenToWorldPointRay, out distanceToPlane);
        Vector3 worldPosition = screenToWorldPointRay.GetPoint(distanceToPlane);

        // Check if the screen point is valid for this particular board
        if (boardWorldSpaceRect.Contains(new Vector2(worldPosition.x, worldPosition.y)))
        {
            //Transform screen space location to board space location
            float boardX = (worldPosition.x - boardWorldSpaceRect.min.x) / boardWorldSpaceRect.size.x * SceneSingleton<Board>.Instance.BoardLayouts.Width;
            // The normalized offset inside the bounds is scaled to the layout's cell count. For
            // example, with min.x = -4, size.x = 8, Width = 8 and world x = 1.5, boardX = 5.5/8*8
            // = 5.5, which floors to column 5.
            float boardY = (worldPosition.y - boardWorldSpaceRect.min.y) / boardWorldSpaceRect.size.y * SceneSingleton<Board>.Instance.BoardLayouts.Height;
            Vector2 boardPosition =  new Vector2(boardX, boardY);

            int y = Mathf.FloorToInt(boardPosition.y);
            int x = Mathf.FloorToInt(boardPosition.x);

            // Only negative cells are rejected here. Points left or below the bounds are already
            // filtered out by the Contains check.
            if (x >= 0 && y >= 0)
            {
                Gem hitGem = m_board.GetAtPosition(x, y);

                if (hitGem)
                {
                    GameObject raycastResultGameObject = hitGem.gameObject;

                    RaycastResult result = new RaycastResult
                    {
                        gameObject = raycastResultGameObject,
                        module = this,
                        distance = Vector3.Magnitude(m_camera.transform.position - raycastResultGameObject.transform.position),
                        worldPosition = raycastResultGameObject.transform.position,
                        worldNormal = Vector3.up,
                        screenPosition = eventData.position,
                        index = resultAppendList.Count,
                        sortingLayer = 0,
                        sortingOrder = 0
                    };

                    resultAppendList.Add(result);
                }
            }
        }
    }

    public void OnGemEnter(PointerEventData eventData)
    {
        // Each handler ignores events with no entered object. This one forwards the Gem found on
        // that object, which is null if the object has no Gem component.
        if (eventData.pointerEnter == null)
        {
            return;
        }

        OnPointerEnter(eventData.pointerEnter.GetComponent<Gem>());
    }

    public void OnGemExit(PointerEventData eventData)
    {
        if (eventData.pointerEnter == null)
        {
            return;
        }

        OnPointerExit(eventData.pointerEnter.GetComponent<Gem>());
    }

    public void OnGemUp(PointerEventData eventData)
    {
        if (eventData.pointerEnter == null)
        {
            return;
        }

        // This handler takes its gem from the pressed object rather than the entered one. The null
        // guard above still checks pointerEnter.
        OnPointerUp(eventData.pointerPress.GetComponent<Gem>());
    }

    public void OnGemDown(PointerEventData eventData)
    {
        if (eventData.pointerEnter == null)
        {
            return;
        }

        OnPointerDown(eventData.pointerEnter.GetComponent<Gem>());
    }
}
