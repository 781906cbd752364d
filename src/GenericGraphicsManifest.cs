/*
 * Serialized lookup tables for shared art: four faction banner prefabs are exposed directly,
 * banner sprites are picked by faction, and generic sprites and perk icons are found by string
 * identifier, returning null when nothing matches.
 */
using MM.Online;
using UnityEngine;

public class GenericGraphicsManifest : Manifest
{
    [SerializeField]
    GameObjectResource m_chatFactionBanner;
    [SerializeField]
    GameObjectResource m_hubFactionBanner;
    [SerializeField]
    GameObjectResource m_joinFactionBanner;

    [SerializeField]
    GameObjectResource m_genericMeshFactionBanner;

    //Sprite
    [SerializeField]
    SpriteResource[] m_factionBannerSprites;

    [SerializeField]
    SpriteGenericResource[] m_spritesGeneric;

    [SerializeField]
    PerkIcon[] m_perkIcons;

    public GameObjectResource ChatFactionBanner
    {
        get { return m_chatFactionBanner; }
    }

    public GameObjectResource HubFactionBanner
    {
        get { return m_hubFactionBanner; }
    }

    public GameObjectResource JoinFactionBanner
    {
        get { return m_joinFactionBanner; }
    }

    public GameObjectResource GenericMeshFactionBanner
    {
        get { return m_genericMeshFactionBanner; }
    }

    /// <summary>
    /// Indexes by the enum's integer value, so the array order must follow FactionType. A value
    /// beyond the array end throws IndexOutOfRangeException.
    /// </summary>
    public SpriteResource GetFactionBannerSprite(FactionType type)
    {
        return m_factionBannerSprites[(int)type];
    }

    /// <summary>
    /// Linear scan with ordinal string equality; the first matching entry wins, so later duplicates
    /// are never returned.
    /// </summary>
    public SpriteResource GetGenericSprite(string id)
    {
        for (int i = 0; i < m_spritesGeneric.Length; ++i)
        {
            SpriteGenericResource r = m_spritesGeneric[i];
            if (r.Identifier == id)
                return r.Sprite;
        }

        return null;
    }

    /// <summary>
    /// Same scan, but returns the whole entry so the caller gets both the icon and its glow.
    /// </summary>
    public PerkIcon GetPerkIcon(string id)
    {
        for (int i = 0; i < m_perkIcons.Length; ++i)
        {
            PerkIcon icon = m_perkIcons[i];
            if (icon.Identifier == id)
                return icon;
        }

        return null;
    }

    [System.Serializable]
    public class SpriteGenericResource
    {
        public string Identifier;
        public SpriteResource Sprite;
    }

    [System.Serializable]
    public class PerkIcon
    {
        public string Identifier;
        public SpriteResource Icon;
        public SpriteResource IconGlow;
    }
}
