/*
 * A ScriptableObject asset that holds the element definitions, loaded from Resources under the
 * name "Elements" on first use. Static helpers return an element at random, by index or by name,
 * and report an element's index in the array.
 */
using UnityEngine;
using System;

public class Elements : ScriptableObject
{
    public Element[] ElementalTypes;

    static Elements s_instance;
    static Elements Instance
    {
        get
        {
            if (s_instance == null)
            {
                // The asset is loaded once and cached. `as` yields null if the asset is missing or
                // has another type, and the helpers then fail when they read ElementalTypes.
                s_instance = Resources.Load("Elements") as Elements;
            }
            return s_instance;
        }
    }

	public static Element CreateRandom()
    {
        var elements = Instance.ElementalTypes;
        // The integer Random.Range excludes its upper bound, so the result is 0 to Length-1; an
        // empty array gives index 0 and throws.
        return elements[UnityEngine.Random.Range(0, elements.Length)];
    }

    public static Element CreateByIndex(int index)
    {
        var elements = Instance.ElementalTypes;

        // Only the upper bound is checked; for example, 7 with five elements logs and is replaced
        // by a random index, while a negative index still reaches the array.
        if (index >= elements.Length)
        {
            Debug.Log("Index out of range: " + index.ToString());
            index = UnityEngine.Random.Range(0, elements.Length);
        }

        return elements[index];
    }

    public static int GetTypeIndex(Element element)
    {
        var elements = Instance.ElementalTypes;
        return Array.IndexOf(elements, element);
    }

    public static Element GetByName(string elementName)
    {
        try
        {
            // Parsing ignores case. An unknown or null name throws, and that is caught below.
            Element.Type enumType = (Element.Type)Enum.Parse(typeof(Element.Type), elementName, true);
            for (int i = 0; i < Instance.ElementalTypes.Length; ++i)
            {
                if (Instance.ElementalTypes[i].Identifier == enumType)
                {
                    return Instance.ElementalTypes[i];
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.GetType());
            Debug.Log(e.Message);
            Debug.Log("Returning null because horrible life is horrible");
            return null;
        }

        Debug.Log("Returning null because I still can't find what I'm looking for");
        // Reached when the name parsed but no element has that identifier.
        return null;
    }
}
