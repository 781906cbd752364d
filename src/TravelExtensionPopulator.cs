/*
 * Lazily creates a travel extension node from UIGlobalNodes under this object. Callers get the
 * node itself or its Canvas, UberButton and Text by child path names. Each getter calls Check
 * first, so the node is created once, on first access.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

using System;

[ Serializable ]
public class TravelExtensionPopulator : MonoBehaviour
{
    GameObject m_instantiatedObject;

    [ SerializeField ]
    string m_canvasName = "TravelDetailsPrevious";

    [ SerializeField ]
    string m_buttonName = "ButtonUber";

    [ SerializeField ]
    string m_buttonTextName = "ButtonUber/Anim/Text";
    
    // Check if we have instantiated object, instantiate one if not
    void Check()
    {
        if( m_instantiatedObject != null )
        {
            return;
        }

        // Create UI node
        m_instantiatedObject = Singleton< UIGlobalNodes >.Instance.InstantiateTravelExtensionNode();
        m_instantiatedObject.transform.SetParent( transform, false );
    }

    protected static T GetComponentFromNode< T >( GameObject obj, string childName )
    {
        if( childName == null )
        {
            return default( T );
        }

        // Only the exact name "Root" maps to the node itself, so the default canvas name is looked
        // up as a child path.
        Transform child = childName == "Root" ? obj.transform : obj.transform.FindChild( childName );
        if( child != null )
        {
            return child.gameObject.GetComponent< T >();
        }

        return default( T );
    }
    
    public GameObject GetRoot()
    {
        Check();

        return m_instantiatedObject;
    }

    public Canvas GetCanvas()
    {
        Check();

        return GetComponentFromNode< Canvas >( m_instantiatedObject, m_canvasName );
    }

    public UberButton GetButton()
    {
        Check();

        return GetComponentFromNode< UberButton >( m_instantiatedObject, m_buttonName );
    }

    public Text GetButtonText()
    {
        Check();

        return GetComponentFromNode< Text >( m_instantiatedObject, m_buttonTextName );
    }
}
