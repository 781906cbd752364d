/*
 * Lets the player choose sort and display options for the monster list and returns the result only
 * if something changed. Open copies the incoming data into m_data and refreshes every toggle from
 * it. Each toggle event writes into m_data and compares it with m_previousData, the baseline set
 * at the first Open and after every result that is returned. UIOnClose stores and returns the data
 * only when it differs from that baseline. m_allToggleButtons is built in OnEnable, so the popup
 * must be enabled before Open or UpdateView runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonsterFilterPopup : Popup<MonsterFilterData>
{
    public string OpenAnimTriggerId = "MonsterSortOpen";
    public string CloseAnimTriggerId = "MonsterSortClose";
	public GameObject BasePanel;

    [SerializeField]
    private GameObject m_sortOptionsParent;

    [SerializeField]
    private GameObject m_displayOptionsParent;

    [SerializeField]
    private UIToggleButton m_ascendingSortButton;

    [SerializeField]
    private Image m_ascendingButtonImage;

    [SerializeField]
    private List<UIToggleButton> m_sortToggleButtons;
    [SerializeField]
    private List<UIToggleButton> m_displayToggleButtons;

    
    bool m_dataChanged;
    MonsterFilterData m_previousData;
    MonsterFilterData m_data;

    List<UIToggleButton> m_allToggleButtons;

    /// <summary>
    /// The ascending button is the only two-state control, so it also listens for untoggle. The
    /// other buttons act as exclusive choices and report only selection.
    /// </summary>
    void OnEnable()
    {
        m_allToggleButtons = new List<UIToggleButton>();
        m_allToggleButtons.AddRange(m_sortToggleButtons);
        m_allToggleButtons.AddRange(m_displayToggleButtons);
        m_allToggleButtons.Add(m_ascendingSortButton);

        m_allToggleButtons.ForEach(x => x.OnToggled += OnButtonToggled);
        m_ascendingSortButton.OnUntoggled += OnButtonToggled;
    }

    void OnDisable()
    {
        m_ascendingSortButton.OnUntoggled -= OnButtonToggled;

        // Clearing the list means the next OnEnable rebuilds it without duplicates.
        m_allToggleButtons.ForEach(x => x.OnToggled -= OnButtonToggled);
        m_allToggleButtons.Clear();
    }

    public override bool Open(MonsterFilterData data)
    {
        // Edits go to a copy, so the caller's object is unchanged until a result is returned.
        m_data = new MonsterFilterData(data);

        // The baseline is taken only on the first Open. Later opens compare against the last
        // returned result.
        if (m_previousData == null) m_previousData = data;

        m_dataChanged = false;
        UpdateView(data);

        BasePanel.SetActive(true);

        return true;
    }

    public void UpdateView(MonsterFilterData data)
    {
        if (m_sortOptionsParent)
        {
            m_sortOptionsParent.SetActive(data.ShowSortingOptions);
        }

        if (m_displayOptionsParent)
        {
            m_displayOptionsParent.SetActive(data.ShowDisplayOptions);
        }


        for (int i = 0; i < m_allToggleButtons.Count; i++)
        {
            var button = m_allToggleButtons[i];

            // Buttons are matched by identifier, and each option group turns on exactly the button
            // that matches the data. Unknown identifiers are left untouched.
            switch (button.Identifier)
            {
                case "ASCENDING":
                    button.Toggled = data.Ascending;
                    break;
                case "ELEMENT":
                    button.Toggled = data.SortBy == MonsterFilterData.SortingOptions.Element;
                    break;
                case "CLASS":
                    button.Toggled = data.SortBy == MonsterFilterData.SortingOptions.Class;
                    break;
                case "POWER":
                    button.Toggled = data.SortBy == MonsterFilterData.SortingOptions.Power;
                    break;

                case "NAME":
                    button.Toggled = data.DisplayBy == MonsterFilterData.DisplayOptions.Name;
                    break;
                case "ATTACK":
                    button.Toggled = data.DisplayBy == MonsterFilterData.DisplayOptions.Attack;
                    break;
                case "CRITICAL":
                    button.Toggled = data.DisplayBy == MonsterFilterData.DisplayOptions.Critical;
                    break;
                case "DEFENSE":
                    button.Toggled = data.DisplayBy == MonsterFilterData.DisplayOptions.Defense;
                    break;
                default:
                    break;
            }
        }

        // Mirrors the arrow from m_data, which Open has just set to match the shown data.
        FlipAscendingImage();
    }

    public void UIOnClose()
    {
        if (m_dataChanged)
        {
            // The chosen settings are also kept on the sorter singleton. The baseline moves only
            // when a result is actually returned.
            MelriLor.Core.Singleton<MonsterFilterSorter>.Instance.StoredData = m_data;
            CloseWithResult(m_data);
            m_previousData = m_data;
        }
		BasePanel.SetActive (false);
    }

    void OnButtonToggled(UIToggleButton button)
    {
        UpdateDataValue(button.Identifier, button.Toggled);

        // Compared against the baseline rather than the previous click, so selecting an option and
        // then reselecting the original counts as no change.
        m_dataChanged = !m_data.IsEqualTo(m_previousData);

        if (button.Identifier == "ASCENDING")
        {
            FlipAscendingImage();
        }
    }

    void FlipAscendingImage()
    {
        // The arrow is mirrored horizontally when ascending, with a scale of -1 on X, and left
        // normal otherwise.
        float scaleX = m_data.Ascending ? -1 : 1;
        var currentScale = m_ascendingButtonImage.transform.localScale;
        Vector3 newScale = new Vector3(scaleX, currentScale.y, currentScale.z);
        m_ascendingButtonImage.transform.localScale = newScale;        
    }

    void UpdateDataValue(string identifier, bool toggled)
    {
        // Only ASCENDING uses the toggled flag. The other identifiers always select their option,
        // because untoggle events reach here only from the ascending button.
        switch (identifier)
        {
            case "ASCENDING":
                m_data.Ascending = toggled;
                break;
            case "ELEMENT":
                m_data.SortBy = MonsterFilterData.SortingOptions.Element;
                break;
            case "CLASS":
                m_data.SortBy = MonsterFilterData.SortingOptions.Class;
                break;
            case "POWER":
                m_data.SortBy = MonsterFilterData.SortingOptions.Power;
                break;

            case "NAME":
                m_data.DisplayBy = MonsterFilterData.DisplayOptions.Name;
                break;
            case "ATTACK":
                m_data.DisplayBy = MonsterFilterData.DisplayOptions.Attack;
                break;
            case "CRITICAL":
                m_data.DisplayBy = MonsterFilterData.DisplayOptions.Critical;
                break;
            case "DEFENSE":
                m_data.DisplayBy = MonsterFilterData.DisplayOptions.Defense;
                break;
            default:
                break;
        }
    }
}
