/*
 * Builds a scrolling credits list from a CreditsDatabase and scrolls it upward without stopping.
 * On Awake the content is filled once, with the header prefab first, then one prefab per database
 * entry chosen by its type, then the footer prefab, and the view is placed at the top. Each frame
 * the position moves at a speed that does not depend on content height, and it wraps back to the
 * top when it runs past either end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class Credits : MonoBehaviour
{
    /// <summary>
    /// Measured in units of content height (sizeDelta.y) per second, because Update divides by that
    /// height.
    /// </summary>
    public float ScrollSpeed;
	
    public bool Localize;

    public bool ResetOnEnable;

    ScrollRect m_scroll;

    public GameObject TitlePrefab;
    public GameObject EntryPrefab;
    public GameObject CopyrightPrefab;
    public GameObject SpacePrefab;
    public GameObject HeaderPrefab;
    public GameObject FooterPrefab;

    public CreditsDatabase m_data;

    void Awake()
    {
        m_scroll = GetComponent<ScrollRect>();

        // The content is filled before the position is set, so the reset to the top applies to the
        // full list.
        CreateCredits();

        if (m_scroll != null)
        {
            m_scroll.verticalNormalizedPosition = 1f;
        }
    }

    void OnEnable()
    {
        if (ResetOnEnable && m_scroll != null)
        {
            m_scroll.verticalNormalizedPosition = 1f;
        }
    }

    void Update()
    {
        // Converts the speed to normalized units: with a content height of 2000 and a ScrollSpeed
        // of 100, the position drops 0.05 per second, so one full pass takes 20 seconds.
        float delta = 1 / m_scroll.content.sizeDelta.y;
        m_scroll.verticalNormalizedPosition -= Time.deltaTime * delta * ScrollSpeed;

        // Once the position passes the bottom (below 0) or goes above the top, it jumps back to 1
        // so the credits loop.
        if (m_scroll.verticalNormalizedPosition > 1f || m_scroll.verticalNormalizedPosition <0f)
        {
            m_scroll.verticalNormalizedPosition = 1f;
        }
    }

    public void CreateCredits()
    {

        // Existing children mean the credits were already built, so a second call adds nothing.
        if ( m_scroll.content.childCount > 0 )
        {
            return;
        }

		GameObject headerEntry = (GameObject)GameObject.Instantiate(HeaderPrefab);
		headerEntry.transform.SetParent(m_scroll.content.transform, false);

        List<CreditsEntry> entries = m_data.Entries;
        for (int i = 0; i < entries.Count; ++i)
        {
            CreditsEntry entry = entries[i];

            switch (entry.Type)
            {
                case CreditsEntry.EntryType.Header:
				{
                    GameObject titleEntry = (GameObject)GameObject.Instantiate(TitlePrefab);
                    var pText = titleEntry.GetComponentInChildren<UnityEngine.UI.Text>();
					string title = entry.Text;
                    pText.SetText(title);
                    titleEntry.transform.SetParent(m_scroll.content.transform, false);
				}
				break;

                case CreditsEntry.EntryType.Entry:
				{
                    GameObject creditEntry = (GameObject)GameObject.Instantiate(EntryPrefab);
                    var text = creditEntry.GetComponentInChildren<UnityEngine.UI.Text>();
                    text.text = entry.Text;
                    creditEntry.transform.SetParent(m_scroll.content.transform, false);
				}
				break;
				
				case CreditsEntry.EntryType.Copyright:
				{
                    GameObject copyrightEntry = (GameObject)GameObject.Instantiate(CopyrightPrefab);
                    var text = copyrightEntry.GetComponentInChildren<UnityEngine.UI.Text>();
					string msg = entry.Text;
                    text.SetText(msg);
                    copyrightEntry.transform.SetParent(m_scroll.content.transform, false);
				}
				break;

                case CreditsEntry.EntryType.Space:
				{
                    GameObject headerSpace = (GameObject)GameObject.Instantiate(SpacePrefab);
                    headerSpace.transform.SetParent(m_scroll.content.transform, false);
				}
				break;

                // This entry is shown only when the app version is known, and the entry text is
                // used as a prefix in front of the version string.
                case CreditsEntry.EntryType.Version:
				{
                    if (MelriLor.Core.Parameters.AppVersion != MelriLor.Core.Parameters.UnknownParamString)
                    {
                        GameObject creditEntry = (GameObject)GameObject.Instantiate(EntryPrefab);
                        var text = creditEntry.GetComponentInChildren<UnityEngine.UI.Text>();
                        string appVersion = entry.Text;
                        text.text = appVersion + MelriLor.Core.Parameters.AppVersion;
                        creditEntry.transform.SetParent(m_scroll.content.transform, false);
                    }
                    break;
				}
				
                // Invalid, and any other type, adds nothing.
                default:
                    break;
            }

        }

		// The footer is added last so it follows every entry.
		GameObject footerSpace = (GameObject)GameObject.Instantiate(FooterPrefab);
		footerSpace.transform.SetParent(m_scroll.content.transform, false);
        
    }
}
