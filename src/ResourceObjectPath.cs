/*
 * A serializable holder that exposes a payload asset bundle GUID read-only.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourceObjectPath
{
	[SerializeField]
	private string m_assetBundleGuid;
    
	public string PayloadAssetBundleGuid
	{
		get
		{
			return m_assetBundleGuid;
		}
	}
}
