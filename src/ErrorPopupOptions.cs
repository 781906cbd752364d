/*
 * Builds one toggle entry per Option under this object and keeps a running count of ticked
 * toggles. The count is reported through OnAnyToggleChanged after building and on every toggle
 * change. Entries live in a static stack that OnDisable and each Populate destroy, resetting the
 * count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MelriLor.UI;
using System.Collections.Generic;

public class ErrorPopupOptionEntry : MonoBehaviour
{
    public SmartText Text;
    public Toggle toggle;
}

public class ErrorPopupOptions : MonoBehaviour
{
    public class Option
    {
        public string Text;
        public bool StartsOn;

        public Option(string text, bool startsOn = false)
        {
            Text = text;
            StartsOn = startsOn;
        }
    }
    
    public delegate void ToggleChanged( int ticked );    
    public ToggleChanged OnAnyToggleChanged;

    [SerializeField]
    ErrorPopupOptionEntry m_entryPrefab;

    [SerializeField]
    private ErrorPopup m_errorPopup;

    /// <summary>
    /// Static, so it is shared by every ErrorPopupOptions instance.
    /// </summary>
    private static Stack<GameObject> s_Options = new Stack<GameObject>();
    private int TickedOptions;

    public void OnDisable()
    {
        foreach (var v in s_Options)
        {
            Destroy(v);
        }
        
        s_Options.Clear();

        TickedOptions = 0;
    }

    /// <summary>
    /// A null array hides the container and reports nothing; otherwise old entries and the count
    /// are cleared first. Example: three options, two starting on, report 2.
    /// </summary>
    public void Populate( Option[] entries )
    {
        if( entries == null )
        {
            gameObject.SetActive( false );
            return;
        }

        gameObject.SetActive( true );
        OnDisable();

        for( int i = 0; i < entries.Length; ++i )
        {
            ErrorPopupOptionEntry entry = Instantiate( m_entryPrefab );
            // isOn is set before the listener is added, so the starting state counts only once,
            // below.
            entry.toggle.isOn = entries[ i ].StartsOn;
            entry.toggle.onValueChanged.AddListener( 
                ( bool v ) =>
                {
                    RegisterTick( v );
                }
            );

            entry.Text.SetText( entries[i].Text );
            
            if( entry.toggle.isOn )
            {
                RegisterTick(true);
            }

            entry.transform.SetParent(transform);
            RectTransform rectTransform = entry.GetComponent<RectTransform>();
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.localScale = Vector2.one;
            rectTransform.localPosition = Vector2.zero;

            s_Options.Push(entry.gameObject);
        }

        OnAnyToggleChanged(TickedOptions);
    }

    public void RegisterTick(bool isTicked)
    {
        // Each tick adds one and each untick removes one.
        TickedOptions += isTicked ? 1 : -1;
        OnAnyToggleChanged(TickedOptions);
    }
}
