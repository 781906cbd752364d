/*
 * Lazily creates a travel UI node from UIGlobalNodes under this object and moves it to the locator
 * when one is set. Callers fetch its Canvas, UberButton and Text by child path names. Every getter
 * calls Check first, so the first access creates the node and later ones reuse it.
 * MapZonePopulator's OnEnable reads the three getters.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

using System;

[ Serializable ]
public class TravelDetailsNodePopulator : MonoBehaviour
{
    // Locator object, if not null we position instantiated node to locator position
    [ SerializeField ]
    GameObject m_locator;

    GameObject m_instantiatedObject;

    [ SerializeField ]
    string m_nextCityContainerName = "Root";

    [ SerializeField ]
    string m_nextCityButtonName = "ButtonUber";

    [ SerializeField ]
    string m_nextCityButtonTextName = "ButtonUber/Anim/Text";
    
    // Check if we have instantiated object, instantiate one if not
    void Check()
    {
        if( m_instantiatedObject != null )
        {
            return;
        }

        // Create UI node
        m_instantiatedObject = Singleton< UIGlobalNodes >.Instance.InstantiateTravelNode();
        // Local values are kept on parenting; the locator then overrides the world position.
        m_instantiatedObject.transform.SetParent( transform, false );

        if( m_locator != null )
        {
            m_instantiatedObject.transform.position = m_locator.transform.position;
        }
    }

    protected static T GetComponentFromNode< T >( GameObject obj, string childName )
    {
        if( childName == null )
        {
            return default( T );
        }

        // The name "Root" means the node itself; other names are paths such as
        // "ButtonUber/Anim/Text" through nested children. A null name or missing child gives null.
        Transform child = childName == "Root" ? obj.transform : obj.transform.FindChild( childName );
        if( child != null )
        {
            return child.gameObject.GetComponent< T >();
        }

        return default( T );
    }
    
    public Canvas GetNextCityContainer()
    {
        Check();

        return GetComponentFromNode< Canvas >( m_instantiatedObject, m_nextCityContainerName );
    }

    public UberButton GetNextCityButton()
    {
        Check();

        return GetComponentFromNode< UberButton >( m_instantiatedObject, m_nextCityButtonName );
    }

    public Text GetNextCityButtonText()
    {
        Check();

        return GetComponentFromNode< Text >( m_instantiatedObject, m_nextCityButtonTextName );
    }
}
