/*
 * A cheat-tool window type that adds nothing to CheatToolWindow.
 */
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MM.CheatTools
{
    public class CheatEditEvents : CheatToolWindow
    {
    }
}
