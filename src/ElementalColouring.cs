/*
 * Restyles inspector-assigned UI graphics, outlines, sprites, trails, renderers and GameObjects to
 * match one of five element types. On Start, on OnValidate and whenever CurrentElement is set,
 * SwapElement passes the current element to every colouring, gradient, texturing and toggle entry.
 * Each entry picks its value for that element through a switch and writes it to its own target
 * arrays. Colour writes replace only red, green and blue and keep each target's alpha. Renderer
 * targets share one MaterialPropertyBlock per element, created on first use and cached, so colour
 * and texture values set by different entries for the same element end up in the same block.
 */
using UnityEngine;

public class ElementalColouring : MonoBehaviour
{
    #region Classes

    /// <summary>
    /// Implemented by ElementsColouring, GameObjectElementToggle and ElementsTexturing; the context
    /// argument is how an entry reaches the component's shared property block.
    /// </summary>
    public interface IColouring
    {
        void Colourise(ElementalColouring context, Element.Type element);
    }

    [System.Serializable]
    public class GraphicElementColouring
    {
        public UnityEngine.UI.Graphic[] Objects;

        /// <summary>
        /// Expects Objects to be assigned, because there is no null check before Length is read.
        /// </summary>
        public void Colourise(Color colour)
        {
            for (int i = 0; i < Objects.Length; i++)
            {
                // Only RGB comes from the element colour; each graphic keeps its own alpha, so
                // faded or hidden graphics stay that way.
                Objects[i].color = new Color(colour.r, colour.g, colour.b, Objects[i].color.a);
            }
        }
    }

    [System.Serializable]
    public class OutlineElementColouring
    {
        public UnityEngine.UI.Outline[] Objects;

        public void Colourise(Color colour)
        {
            // An unassigned outline array leaves outlines untouched instead of throwing.
            if (Objects == null)
                return;
            
            for (int i = 0; i < Objects.Length; i++)
            {
                Objects[i].effectColor = new Color(colour.r, colour.g, colour.b, Objects[i].effectColor.a);
            }
        }
    }

    [System.Serializable]
    public class SpriteElementColouring
    {
        public SpriteRenderer[] Objects;

        public void Colourise(Color colour)
        {
            for (int i = 0; i < Objects.Length; i++)
            {
                Objects[i].color = new Color(colour.r, colour.g, colour.b, Objects[i].color.a);
            }
        }
    }

    [System.Serializable]
    public class SmoothTrailElementColouring
    {
        public PigeonCoopToolkit.Effects.Trails.SmoothTrail[] Trails;

        public void Colourise(Color colour)
        {
            if (Trails == null)
                return;
            
            for (int i = 0; i < Trails.Length; i++)
            {
                // Gradient is a reference type, so this is the trail's own gradient object, not a
                // copy.
                var gradient = Trails[i].TrailData.ColorOverLife;
                // colorKeys hands back a separate array, which is why new keys are built and
                // assigned back instead of editing these in place.
                var colourKeys = gradient.colorKeys;
                var colourKeysCount = colourKeys.Length;

                var newColourKeys = new GradientColorKey[colourKeysCount];

                for (int colourKey = 0; colourKey < colourKeysCount; colourKey++)
                {
                    var key = colourKeys[colourKey];

                    // Each key keeps its time and its colour's alpha and takes the new RGB; for
                    // example a key (1,0,0,1) at time 0.5 recoloured to blue becomes (0,0,1,1) at
                    // 0.5. Alpha keys are not touched.
                    newColourKeys[colourKey].color = new Color(colour.r, colour.g, colour.b, key.color.a);
                    newColourKeys[colourKey].time = key.time;
                }

                // Writing the array back is what makes the change visible on the trail.
                gradient.colorKeys = newColourKeys;
            }
        }
    }

    [System.Serializable]
    public class SmoothTrailElementGradientColouring
    {
        public PigeonCoopToolkit.Effects.Trails.SmoothTrail[] Trails;

        public void Colourise(Gradient gradient)
        {
            for (int i = 0; i < Trails.Length; i++)
            {
                // Every trail is given the same Gradient instance, so a later colorKeys write on
                // one of them changes all trails sharing it and the serialized gradient itself.
                Trails[i].TrailData.ColorOverLife = gradient;
            }
        }
    }

    [System.Serializable]
    public class ImageElementTexture
    {
        public UnityEngine.UI.Image[] Objects;

        public void Texture(Sprite sprite)
        {
            for (int i = 0; i < Objects.Length; i++)
            {
                Objects[i].sprite = sprite;
            }
        }
    }

    [System.Serializable]
    public class SpriteElementTexture
    {
        public SpriteRenderer[] Objects;

        public void Texture(Sprite sprite)
        {
            for (int i = 0; i < Objects.Length; i++)
            {
                Objects[i].sprite = sprite;
            }
        }
    }

    [System.Serializable]
    public class MaterialElementTexture
    {
        public Renderer[] Objects;
        /// <summary>
        /// Must name a texture property on the renderers' shader, or the value has no visible
        /// effect.
        /// </summary>
        public string MaterialPropertyName = "_Diffuse";

        public void Texture(Sprite sprite, MaterialPropertyBlock properties)
        {
            // Uses the sprite's whole texture rather than its rectangle within that texture, and
            // reads sprite.texture, so the sprite for the element must be assigned.
            properties.SetTexture(MaterialPropertyName, sprite.texture);

            for (int i = 0; i < Objects.Length; i++)
            {
                var renderer = Objects[i];
                // The block already holds any values set earlier for this element, so colour and
                // texture written by different entries are applied together.
                renderer.SetPropertyBlock(properties);
            }
        }
    }

    [System.Serializable]
    public class MaterialElementColouring
    {
        public Renderer[] Objects;
        /// <summary>
        /// Must name a colour property on the renderers' shader.
        /// </summary>
        public string MaterialPropertyName = "_Color";

        public void Colourise(Color colour, MaterialPropertyBlock properties)
        {
            // Unlike the other colour targets, alpha comes from the element colour here, since a
            // property value has no existing alpha to keep.
            properties.SetColor(MaterialPropertyName, colour);

            for (int i = 0; i < Objects.Length; i++)
            {
                var renderer = Objects[i];
                renderer.SetPropertyBlock(properties);
            }
        }
    }

    [System.Serializable]
    public class GameObjectElementToggle : IColouring
    {
        public GameObject[] Red;
        public GameObject[] Blue;
        public GameObject[] Green;
        public GameObject[] Yellow;
        public GameObject[] Purple;

        /// <summary>
        /// Sets the same active state on every object in the array.
        /// </summary>
        public void ForEach(ref GameObject[] array, bool active)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i].SetActive(active);
            }
        }

        /// <summary>
        /// For a matching element, exactly one group is enabled and the other four disabled; for
        /// example Water enables Blue and disables Red, Green, Yellow and Purple. Any other element
        /// value disables all five.
        /// </summary>
        public void Colourise(ElementalColouring context, Element.Type element)
        {
            ForEach(ref Red,    element == Element.Type.Fire );
            ForEach(ref Blue,   element == Element.Type.Water );
            ForEach(ref Green,  element == Element.Type.Earth );
            ForEach(ref Yellow, element == Element.Type.Light );
            ForEach(ref Purple, element == Element.Type.Dark );
        }
    }

    [System.Serializable]
    public class ElementsColouring : IColouring
    {
        public string               Name;
        public Color                Red;
        public Color                Blue;
        public Color                Green;
        public Color                Yellow;
        public Color                Purple;

        public GraphicElementColouring Graphics;
        public OutlineElementColouring Outlines;
        public SpriteElementColouring Sprites;
        public SmoothTrailElementColouring Trails;
        public MaterialElementColouring Materials;

        /// <summary>
        /// Any element value outside the five listed cases falls back to the Red colour.
        /// </summary>
        public Color GetColour(Element.Type element)
        {
            switch (element)
            {
                case Element.Type.Fire:     return Red;
                case Element.Type.Water:    return Blue;
                case Element.Type.Earth:    return Green;
                case Element.Type.Light:    return Yellow;
                case Element.Type.Dark:     return Purple;
            }

            return Red;
        }

        public void Colourise(ElementalColouring context, Element.Type element)
        {
            var colour = GetColour(element);
            // Graphics and Sprites are called without a null check, unlike Outlines and Trails, so
            // they must be assigned.
            Graphics.Colourise(colour);

            // Outlines for new UI system
            if(Outlines != null)
            {
                Outlines.Colourise(colour);
            }

            Sprites.Colourise(colour);
            if (Trails != null)
            {
                Trails.Colourise(colour);
            }

            // The property block is only fetched, and so only created, when renderers are actually
            // listed.
            if (Materials.Objects != null && Materials.Objects.Length > 0)
            {
                // The block is chosen by the component's current element, not by the element
                // argument; these match because SwapElement is always called with m_element.
                var properties = context.GetElementalPropertyBlock();
                Materials.Colourise(colour, properties);
            }
        }
    }

    [System.Serializable]
    public class ElementsGradientColouring
    {
        public string Name;
        public Gradient              Red;
        public Gradient             Blue;
        public Gradient            Green;
        public Gradient           Yellow;
        public Gradient           Purple;

        public SmoothTrailElementGradientColouring Trails;

        /// <summary>
        /// Falls back to the Red gradient for any unlisted element value.
        /// </summary>
        public Gradient GetGradient(Element.Type element)
        {
            switch(element)
            {
                case Element.Type.Fire:     return Red;
                case Element.Type.Water:    return Blue;
                case Element.Type.Earth:    return Green;
                case Element.Type.Light:    return Yellow;
                case Element.Type.Dark:     return Purple;
            }

            return Red;
        }

        public void Colourise(Element.Type element)
        {
            var gradient = GetGradient(element);
            // Trails has no null check, so it must be assigned.
            Trails.Colourise(gradient);
        }
    }

    [System.Serializable]
    public class ElementsTexturing : IColouring
    {
        public string Name;
        public Sprite Red;
        public Sprite Blue;
        public Sprite Green;
        public Sprite Yellow;
        public Sprite Purple;

        public ImageElementTexture    Images;
        public SpriteElementTexture   Sprites;
        public MaterialElementTexture Materials;

        /// <summary>
        /// Despite its name this returns the element's sprite, falling back to Red for unlisted
        /// values.
        /// </summary>
        public Sprite GetColour(Element.Type element)
        {
            switch (element)
            {
                case Element.Type.Fire:     return Red;
                case Element.Type.Water:    return Blue;
                case Element.Type.Earth:    return Green;
                case Element.Type.Light:    return Yellow;
                case Element.Type.Dark:     return Purple;
            }

            return Red;
        }

        public void Colourise(ElementalColouring context, Element.Type element)
        {
            var sprite = GetColour(element);
            // Images and Sprites are used without a null check, so both must be assigned, though
            // their arrays may be empty.
            Images.Texture(sprite);
            Sprites.Texture(sprite);
            
            // As with colouring, a block is only created when renderers are listed.
            if (Materials.Objects != null && Materials.Objects.Length > 0)
            {
                var properties = context.GetElementalPropertyBlock();
                Materials.Texture(sprite, properties);
            }
        }
    }

    #endregion

    [SerializeField]
    Element.Type                m_element;

    [SerializeField]
    ElementsColouring[]         m_elementalColouring;

    [SerializeField]
    ElementsGradientColouring[] m_elementalGradientColouring;

    [SerializeField]
    ElementsTexturing[]         m_elementalTexturing;

    [SerializeField]
    GameObjectElementToggle     m_elementalGameObjects;

    /// <summary>
    /// Holds one block per element, indexed by the element's numeric value, so that value must be 0
    /// to 4.
    /// </summary>
    MaterialPropertyBlock[]     m_elementalPropertyBlocks = new MaterialPropertyBlock[5];

    /// <summary>
    /// Creates the block on first request and reuses it afterwards, so values set on it persist
    /// across later swaps back to the same element.
    /// </summary>
    MaterialPropertyBlock GetElementalPropertyBlock()
    {
        var block = m_elementalPropertyBlocks[(int)m_element];
        if (block == null)
        {
            block = new MaterialPropertyBlock();
            m_elementalPropertyBlocks[(int)m_element] = block;
        }

        return block;
    }

    public Element.Type CurrentElement
    {
        get { return m_element; }
        // Assigning reapplies the whole style even when the value is unchanged.
        set
        {
            m_element = value;
            SwapElement(m_element);
        }
    }

	/// <summary>
	/// Applies the serialized element once at startup so the scene begins in the matching style.
	/// </summary>
	void Start()
    {
        SwapElement(m_element);
    }

    /// <summary>
    /// OnValidate runs in the editor when serialized values change, so inspector edits are shown
    /// without entering play mode.
    /// </summary>
    void OnValidate()
    {
        SwapElement(m_element);
    }

    /// <summary>
    /// Use the above arrays to apply the formatting of each component within an element style.
    /// </summary>
    void SwapElement(Element.Type element)
    {
        // The colouring and texturing arrays are read without null checks, unlike the gradient
        // array, so both must be assigned.
        for (int i = 0; i < m_elementalColouring.Length; i++)
        {
            m_elementalColouring[i].Colourise(this, element);
        }

        // Runs after flat colouring, so for a trail listed in both, the assigned gradient replaces
        // the recoloured one.
        if (m_elementalGradientColouring != null)
        {
            for (int i = 0; i < m_elementalGradientColouring.Length; i++)
            {
                m_elementalGradientColouring[i].Colourise(element);
            }
        }

        // Runs after colouring, so texture values are added to the same property block that colour
        // values were written to.
        for (int i = 0; i < m_elementalTexturing.Length; i++)
        {
            m_elementalTexturing[i].Colourise(this, element);
        }

        // The toggle entry must be assigned, since it is called directly.
        m_elementalGameObjects.Colourise(this, element);
    }
}
