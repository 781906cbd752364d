using System;
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenuAttribute(order=999)]
public class PayloadAssetBundle : ScriptableObject
{
	[SerializeField] public string m_name;
	/// <summary>
	/// Keeps assets saved under the old single field name loading into the iOS setting.
	/// </summary>
	[UnityEngine.Serialization.FormerlySerializedAs("m_distributionMethod")]
	[SerializeField] public BundleDistributionMethod m_iosDistributionMethod;
	[SerializeField] public BundleDistributionMethod m_androidDistributionMethod;

	[SerializeField] private List<ResourceObject> m_assets = new List<ResourceObject>();
	
	[SerializeField] private PlatformPrefetchBehaviour m_prefetchBehaviour = PlatformPrefetchBehaviour.OnDemand;

	#region Properties
	public string Name
	{
		get { return m_name; }
	}
	
	/// <summary>
	/// Gets the resources in this category
	/// </summary>
	/// <value>The resources.</value>
	public List<ResourceObject> Assets
	{
		get { return m_assets; }
	}
	
	/// <summary>
	/// Gets the prefetch behaviour for this category on this platform.
	/// </summary>
	/// <value>The prefetch behaviour.</value>
	public PlatformPrefetchBehaviour PrefetchBehaviour
	{
		get { return m_prefetchBehaviour; }
	}
	#endregion
	
	#region Nested types
	/// <summary>
	/// Enum for how to treat prefetching of the asset bundle
	/// </summary>
	public enum PlatformPrefetchBehaviour
	{
		InitialInstall,
		Prefetch,
		OnDemand
	}

	public enum BundleDistributionMethod
	{
		AlwaysEmbedded,
		EmbeddedOnDemand,
		Remote
	}
	#endregion
	
	#region Methods

	public bool Contains(ResourceObject resource)
	{
		return m_assets.Contains(resource);
	}

	public bool RemoveAsset(ResourceObject resource)
	{
		return m_assets.Remove(resource);
	}

	public void AddAsset(ResourceObject resource)
	{
		// Duplicates are ignored, so each resource appears at most once.
		if(!m_assets.Contains(resource))
		{
			m_assets.Add(resource);
		}
	}

	public void Clear()
	{
		// A new list replaces the old one, so a list taken earlier from Assets keeps its items.
		m_assets = new List<ResourceObject>();
	}
	#endregion
}
