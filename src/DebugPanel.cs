using MM.BattleEngine;
using MM.Board;
using MM.Command.Server;
using MM.Dev;
using P31RestKit;

using UnityEngine;
using UnityEngine.UI;

using Definitions;
using MM.Attributes;
using MM.Command;
using MM.CheatTools;
using MM.Command.Client;
using MelriLor.Core;

/// <summary>
/// Scene-wide debug panel that opens and closes the cheat windows.
/// </summary>
public class DebugPanel : SceneSingleton<DebugPanel>
{
    public GameObject Panel = null;

    /// <summary>
    /// Tracks whether the panel is currently shown.
    /// </summary>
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
