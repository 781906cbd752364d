/*
 * Scene singleton that holds prefab references for shared UI pieces. Each factory method returns a
 * fresh instance at the scene root, or null when its prefab is not assigned, so callers must check
 * the result.
 */
using UnityEngine;

public class UIGlobalNodes : MelriLor.Core.Singleton<UIGlobalNodes>
{
	[SerializeField]
	private GameObject m_buttonUber;
	[SerializeField]
	private GameObject m_travelNode;
	[SerializeField]
	private GameObject m_travelExtensionNode;
	
	public GameObject InstantiateButtonUber()
	{
		if (m_buttonUber == null)
			return null;
		return GameObject.Instantiate( m_buttonUber );
	}

	public GameObject InstantiateTravelNode()
	{
		if (m_travelNode == null)
			return null;
		return GameObject.Instantiate( m_travelNode );
	}

	public GameObject InstantiateTravelExtensionNode()
	{
		if (m_travelExtensionNode == null)
			return null;
		return GameObject.Instantiate( m_travelExtensionNode );
	}
}
