using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wraps a Dropdown listing ScriptableObject assets by name, with an optional leading placeholder
/// entry. The saved choice is restored from PlayerPrefs under the given id.
/// </summary>
public class UIDropdownFiles<T> where T : ScriptableObject
{
    public Dropdown Dropdown;
    public event Action<T> OnChanged = (a)=> { };
    string m_id;
    List<string> m_list;
    List<T> m_assets;
    int m_offset;

    public void Init(string id, Dropdown dropdown, List<T> assets, string firstOption = "Select")
    {
        Dropdown = dropdown;
        m_id = id;
        m_assets = assets.FindAll(a => (ScriptableObject)a);
        m_offset = string.IsNullOrEmpty(firstOption) ? 0 : 1;

        m_list = new List<string>();
        Dropdown.ClearOptions();
        if (!string.IsNullOrEmpty(firstOption))
        {
            m_list.Add(firstOption);
        }

        foreach (T item in m_assets)
        {
            ScriptableObject b = (ScriptableObject)item;

            // Null assets were already left out of m_assets, so names stay aligned with their asset index.
            if (b)
            {
                m_list.Add(b.name);
            }
        }

        Dropdown.AddOptions(m_list);
        // Each Init adds another listener, so calling Init twice on one dropdown raises OnChanged
        // twice per change.
        Dropdown.onValueChanged.AddListener(OnValueChanged);

        string selection = PlayerPrefs.GetString(m_id);
        SetSelection(selection);
    }

    /// <summary>
    /// The placeholder, if any, is never selected this way; unknown names leave the selection
    /// as it is.
    /// </summary>
    public void SetSelection(string assetName)
    {
        if (!string.IsNullOrEmpty(assetName))
        {
            int index = m_list.IndexOf(assetName);
            if (index >= m_offset)
            {
                Dropdown.value = index;
            }
        }
    }

    public bool IsValid()
    {
        return Dropdown.value >= m_offset;
    }

    public string GetSelectedText()
    {
        return Dropdown.options[Dropdown.value].text;
    }

    /// <summary>
    /// Subtracts one for the placeholder when a first option was given; null assets are not listed.
    /// </summary>
    public T GetSelectedAsset()
    {
        return m_assets[Dropdown.value - m_offset];
    }

    public void SaveLastSelection()
    {
        PlayerPrefs.SetString(m_id, GetSelectedText());
    }

    void OnValueChanged(int index)
    {
        if (index >= m_offset)
        {
            OnChanged(GetSelectedAsset());
        }
    }
}
