/*
 * A window that runs the base focus handling, then disables its canvas when it loses focus and
 * enables it again when focus returns.
 */
using UnityEngine.SceneManagement;

public class WindowScene : Window
{
    public override void OnFocusLost()
    {
        base.OnFocusLost();
        if (m_canvas != null)
        {
            m_canvas.enabled = false;
        }
    }

    public override void OnFocusGained()
    {
        base.OnFocusGained();
        if (m_canvas!=null)
        {
            m_canvas.enabled = true;
        }
    }
    
}
