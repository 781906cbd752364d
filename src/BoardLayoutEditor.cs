/*
 * Holds the board layout editor's scene state: the layout name bound to an input field, and the
 * tool picked by the last clicked tool button, which gem options read when clicked. Awake puts the
 * stored name into the field, OnEnable starts tracking edits to it, and Start polls the boot
 * loader until loading is done.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using Definitions;

public class BoardLayoutEditor : SceneSingleton<BoardLayoutEditor>
{
    [HideInInspector]
    public string LayoutName;
    [HideInInspector]
    public BoardToolSelect ToolSelect;
    public GameObject SlotsContainer;
    public InputField LevelName;
    private BoardLayout m_layout;
    private BoardLayout m_copy;
    private bool m_waitingBootLoader;
    public Blocks.FrozenBehaviour FrozenBehaviour;

    /// <summary>
    /// Marking the wait before Start runs keeps the polling loop in Start alive until the boot
    /// loader reports it has finished.
    /// </summary>
    void Awake()
    {
        m_waitingBootLoader = true;
        // This runs before OnEnable adds the listener, so the initial fill of the field is not
        // reported back through OnValueChanged.
        Load();
    }

    void OnEnable()
    {
        LevelName.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Polls every three seconds, checking only after each wait, so even a boot loader that is
    /// already loaded is seen no sooner than three seconds in.
    /// </summary>
    IEnumerator Start()
    {
        while (m_waitingBootLoader)
        {
            yield return new WaitForSeconds(3.0f);
            if (BootLoader.Instance.IsLoaded)
            {
                // Once loading is seen, it is acknowledged, the object is activated and the flag
                // is cleared so the loop ends on its next check.
                BootLoader.Instance.Loaded();
                gameObject.SetActive(true);
                m_waitingBootLoader = false;
                yield return null;
            }
        }
    }

    void OnValueChanged(string value)
    {
        LayoutName = value;
    }

    public void Load()
    {
        LevelName.text = LayoutName;
    }

    public void Save()
    {
    }

    public void New()
    {

    }

    public void Open()
    {
    }

    public void Play()
    {
    }


}
