/*
 * Maps each faction to its banner sprite through a serialized list that GetSpriteForFaction
 * searches by faction.
 */
using Fabric;
using MM.Online;
using MelriLor;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable Manifest
/// </summary>
public class FactionBannerManifest : Manifest {
  [Serializable]
  public class FactionBannerResource {
    public FactionType Faction;
    public SpriteResource Banner;
  }

  public List<FactionBannerResource> Banners;

  public SpriteResource GetSpriteForFaction( FactionType faction ) {
    FactionBannerResource resource = Banners.Find(
      delegate( FactionBannerResource banner ) {
        return banner.Faction == faction;
      } );

    // Find returns the first matching entry, so a duplicated faction uses its earliest banner; an
    // absent one yields null.
    return resource != null ? resource.Banner : null;
  }
}
