
/*
 * Scene singleton component that holds a reference to a debug panel GameObject and a private open
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;

using Definitions;
using MM.CheatTools;
using MelriLor.Core;

public class DebugPanel : SceneSingleton<DebugPanel>
{
    public GameObject Panel = null;

    private bool m_open = false;
    
    public void OpenDebug ()
    {
    }

    public void CloseDebug ()
    {
    }

    void Update()
    {
    }
}
