/*
 * A serializable asset path and GUID; bundle loaders load by AssetPath.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourceObjectAssetBundlePath
{
	public string AssetPath;
	public string AssetGuid;
}
