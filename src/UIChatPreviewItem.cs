/*
 * Exposes one preview row's root object and its SmartText as read-only properties that
 * UIChatPreview toggles and fills.
 */
using MelriLor.UI;
using UnityEngine;

public class UIChatPreviewItem : MonoBehaviour
{
    [SerializeField]
    GameObject m_root;

    [SerializeField]
    SmartText m_text;

    public GameObject Root
    {
        get { return m_root; }
    }

    public SmartText Text
    {
        get { return m_text; }
    }
}
