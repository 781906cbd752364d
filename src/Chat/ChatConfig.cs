using UnityEngine;

/// <summary>
/// Adds a menu item that creates this asset in the editor.
/// </summary>
[CreateAssetMenuAttribute(menuName = "Online/Chat Config")]
public class ChatConfig : ScriptableObject
{
	public string ChatAppId;
}
