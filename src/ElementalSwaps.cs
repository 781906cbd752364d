
/*
 * Static helpers that swap an asset or tint a colour per element. Each swap class pairs one target
 * with an array indexed by the element's numeric value. The array overloads skip null entries and
 * hand each one to its class's Apply. The colour helpers replace only RGB and keep alpha.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using PigeonCoopToolkit;
using PigeonCoopToolkit.Effects.Trails;

public static class ElementalSwaps
{

    #region Classes

    [Serializable]
    public class MaterialSwap
    {
        [SerializeField]
        Renderer m_renderer;

        [SerializeField]
        Material[] m_materials;

        public static void Apply(MaterialSwap swap, Element.Type element)
        {
            // The array needs an entry at the element's index. Renderer.material creates a
            // material instance for this renderer, so other renderers using the shared material
            // are not affected.
            swap.m_renderer.material = swap.m_materials[(int)element];
        }
    }

    [Serializable]
    public class ImageSwap
    {
        [SerializeField]
        Image m_image;

        [SerializeField]
        Sprite[] m_sprites;

        public static void Apply(ImageSwap swap, Element.Type element)
        {
            // The sprite array needs an entry at the element's index.
            swap.m_image.sprite = swap.m_sprites[(int)element];
        }
    }

    [Serializable]
    public class SpriteSwap
    {
        [SerializeField]
        SpriteRenderer m_renderer;

        [SerializeField]
        Sprite[] m_sprites;

        public static void Apply(SpriteSwap swap, Element.Type element)
        {
            // The sprite array needs an entry at the element's index.
            swap.m_renderer.sprite = swap.m_sprites[(int)element];
        }
    }
    #endregion

    public static void Apply(MaterialSwap[] swaps, Element.Type element)
    {
        // Iterate over all our swaps, and perform the swap.
        for (int i = 0; i < swaps.Length; i++)
        {
            var swap = swaps[i];
            if (swap != null)
            {
                MaterialSwap.Apply(swap, element);
            }
        }
    }

    public static void Apply(ImageSwap[] swaps, Element.Type element)
    {
        // Iterate over all our swaps, and perform the swap.
        for (int i = 0; i < swaps.Length; i++)
        {
            var swap = swaps[i];
            if (swap != null)
            {
                ImageSwap.Apply(swap, element);
            }
        }
    }

    public static void Apply(SpriteSwap[] swaps, Element.Type element)
    {
        // Iterate over all our swaps, and perform the swap.
        for (int i = 0; i < swaps.Length; i++)
        {
            var swap = swaps[i];
            if (swap != null)
            {
                SpriteSwap.Apply(swap, element);
            }
        }
    }

    /// <summary>
    /// Unlike the swap overloads, null entries are not skipped here; only a null array is
    /// tolerated.
    /// </summary>
    public static void ApplyColourNoAlpha(Graphic[] images, Color color)
    {
        if (images == null)
            return;
        
        // Iterate over all our swaps, and perform the swap.
        for (int i = 0; i < images.Length; i++)
        {
            var image = images[i];
            image.color = new Color(color.r, color.g, color.b, image.color.a);
        }
    }

    /// <summary>
    /// The systems array must be non-null, while null entries within it are skipped.
    /// </summary>
    public static void Apply(ParticleSystem[] systems, Color color)
    {
        // Iterate over all our swaps, and perform the swap.
        for (int i = 0; i < systems.Length; i++)
        {
            var system = systems[i];
            if (system != null)
            {
                var oldColour = system.startColor;
                // Only the start colour of newly emitted particles is set, and its alpha is kept.
                system.startColor = new Color(color.r, color.g, color.b, oldColour.a);
            }
        }
    }
}
