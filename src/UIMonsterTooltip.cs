/*
 * Shows one monster's name at a screen position; Open fills the view before showing the root, and
 * UpdateView can move and refill an open tooltip.
 */
using UnityEngine;

public class UIMonsterTooltip : SceneSingleton<UIMonsterTooltip>
{
    [SerializeField]
    GameObject m_root;

    [SerializeField]
    UnityEngine.UI.Text m_name;

    public void Open(UIMonsterTooltipData data)
    {
        UpdateView(data);
        m_root.SetActive(true);
    }

    public void Close()
    {
        m_root.SetActive(false);
    }

    public void UpdateView(UIMonsterTooltipData data)
    {
        m_root.transform.position = data.ScreenPosition;
        m_name.text = data.Monster.Definition.LocalizedName;
    }
}
