/*
 * Caches one copy of a source material for each texture, so repeated requests for the same pair
 * return the same instance instead of allocating a new one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.UI
{
    public static class SharedMaterial
    {
        private static Dictionary<Material, Dictionary<Texture, Material>> s_materialCache = new Dictionary<Material, Dictionary<Texture, Material>>();

        public static Material Get(Material source, Texture texture)
        {
            Material material = null;
            Dictionary<Texture, Material> cacheDictionary;
            if(s_materialCache.TryGetValue(source, out cacheDictionary))
            {
                cacheDictionary.TryGetValue(texture, out material);
            }

            // Reached when the pair was never cached or the cached material was destroyed. Unity
            // null checks catch the destroyed case, and the fresh copy then replaces the stale
            // entry.
            if(material == null)
            {
                material = new Material(source);
                material.mainTexture = texture;

                if(!s_materialCache.TryGetValue(source, out cacheDictionary))
                {
                    cacheDictionary = new Dictionary<Texture, Material>();
                    s_materialCache.Add(source, cacheDictionary);
                }

                cacheDictionary[texture] = material;
            }

            return material;
        }

        public static void Clear()
        {
            // Drops every cached entry without destroying the materials, so later Get calls create
            // new copies.
            s_materialCache.Clear();
        }
    }
}
