/*
 * A toolbar button that makes itself the editor's active tool when clicked; gem options then read
 * its flags and its gem, giving popper, power-gem and popper-clearing modes precedence in that
 * order.
 */
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class BoardToolSelect : MonoBehaviour
{
    public GemOption GemOption;
    public bool ClearPowerGem;
    public bool ClearPopper;

    public bool HasPopper { get { return GemOption != null && GemOption.HasPopper; } }

    void Start()
    {
        if (GemOption != null)
            GemOption.Init(GemOption.Gem);
    }

    public void OnClick()
    {
        SceneSingleton<BoardLayoutEditor>.Instance.ToolSelect = this;
    }
}
