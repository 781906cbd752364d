using System;
using System.Collections.Generic;

using UnityEngine;

using MM.Online;

public class PayloadsManifest : Manifest
{
	#region Nested types
	[Serializable]
	public class PayloadAssetBundleDefinition
	{
		public string Name;
		public int	 Version;
		public string Hash;
		/// <summary>
		/// The location of the asset bundle varies depending on where we have downloaded it from. 
		/// When embedded in the build will be embeded, when downloaded from the patch server 
		/// it will be from a different location.
		/// </summary>
		public AssetBundleLoader Location;
		/// <summary>
		/// The resources that are contained in this asset bundle. The path that we need to use to access them through
		/// the asset bundle ManifestClass must be included.
		/// </summary>
        public List<ResourceObjectAssetBundlePath> Resources = new List<ResourceObjectAssetBundlePath>();
	}
	#endregion
	
	#region Variables
	[SerializeField] private List<PayloadAssetBundleDefinition> m_bundles = new List<PayloadAssetBundleDefinition>();
	#endregion
	
	#region Properties
	public List<PayloadAssetBundleDefinition> Bundles{ get { return m_bundles; } }
	#endregion
		
	#region Methods
	/// <summary>
	/// Grabs the resources from this manifest into the assetbundle manager, which need initialisation after a build 
	/// AND at the very beginning of the game so that all the bundle locations are read in appropriately.
	/// </summary>
	public void Initialise()
	{
		for(int i = 0; i < m_bundles.Count; ++i)
		{
			ResourceObjectsManager.AddAssetBundleResource(m_bundles[i]);
		}
	}
	
	/// <summary>
	/// Method to add a given bundle version to the list of available bundles for patching. If the bundle already
	/// exists in the manifest, then we overwrite it's version and hash to the new version.
	/// </summary>
	/// <param name="bundleVersion">The bundle version to add to the manifest.</param>
	public void AddBundleVersion(PayloadAssetBundleDefinition bundleVersion)
	{
		// Bundles match by name only; with several of the same name, only the first one found is
		// updated.
		PayloadAssetBundleDefinition existingBundle = m_bundles.Find(b => { return b.Name == bundleVersion.Name; });
		// If the bundle does not exist directly, then we simply add it to the list of bundles to be 
		// downloaded. If the bundle exists, but the location has changed, we overwrite the 
		// definition entirely, so we end up matching between the master manifest, and the download location.
		if(existingBundle == null)
		{
            // If the bundle does not exist then we just add it.
            m_bundles.Add(bundleVersion);
		}
		else
		{
			// Copy over the new things
			existingBundle.Hash 		= bundleVersion.Hash;
			existingBundle.Location 	= bundleVersion.Location;
			// The resource list is shared with the incoming definition, not copied.
			existingBundle.Resources	= bundleVersion.Resources;
			existingBundle.Version		= bundleVersion.Version;
		}
	}

	#region About the location
	/// <summary>
	/// Swaps an embedded bundle for a server copy when the server lists it with a hash different
	/// from the embedded one. A bundle missing from the embedded map counts as a null hash, so any
	/// server hash replaces it.
	/// </summary>
	public void RefreshBundleSources( Dictionary<string, PayloadService.PayloadDefinition> payloadHashes, Dictionary<string, string> embeddedHashes )
	{
		for( int n = 0; n < m_bundles.Count; n++ )
		{
			PayloadAssetBundleDefinition definition 	= m_bundles[ n ];
			PayloadService.PayloadDefinition payload;
			string embeddedHash;
			if (!embeddedHashes.TryGetValue( definition.Name, out embeddedHash ))
				embeddedHash = null;

			EmbeddedAssetBundleLoader embeddedLoader = definition.Location as EmbeddedAssetBundleLoader;
			if( embeddedLoader != null 
				&& payloadHashes.TryGetValue( definition.Name, out payload ) 
				&& payload.Hash != embeddedHash )
			{
				// Unload EmbeddedAssetBundle.
				embeddedLoader.Unload( true );

				// Create new bundle from server.
				definition.Location = RemoteAssetBundleLoader.CreateFromBundleLoader( embeddedLoader, payload );
			}
		}		

		// Re-registers every bundle so the resource manager picks up the new locations; a bundle
		// that was not swapped is registered again too.
		Initialise();
	}
	#endregion
	#endregion
}
