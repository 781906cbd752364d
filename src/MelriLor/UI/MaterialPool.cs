/*
 * Recycles materials per shader. Get pops a pooled material for the shader or creates a new one.
 * Release files a material under its own shader for a later Get.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    public static class MaterialPool
    {
        private static readonly Dictionary<Shader, Stack<Material>> s_materialPoolDictionary = new Dictionary<Shader, Stack<Material>>();

        public static Material Get(Shader shader)
        {
            Stack<Material> materialPool;
            if(s_materialPoolDictionary.TryGetValue(shader, out materialPool))
            {
                // Entries that compare equal to null, as destroyed Unity objects do, are
                // discarded. Popping continues until a live material turns up or the stack is
                // empty.
                while(materialPool.Count > 0)
                {
                    Material material = materialPool.Pop();
                    if (material != null)
                        return material;
                }

                return new Material(shader);
            }

            return new Material(shader);
        }

        public static void Release(Material material)
        {
            Stack<Material> materialPool;
            // The pool key is the material's current shader, so it is read at release time, not at
            // creation time.
            if (!s_materialPoolDictionary.TryGetValue(material.shader, out materialPool))
            {
                materialPool = new Stack<Material>();
                s_materialPoolDictionary.Add(material.shader, materialPool);
            }

            materialPool.Push(material);
        }
    }
}
