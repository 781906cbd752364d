/// <summary>
/// Holds the monster list's sort field and direction, display field and the visibility of the two
/// option groups. The copy constructor duplicates all five fields. IsEqualTo compares only
/// DisplayBy, SortBy and Ascending, so two instances that differ only in the Show flags count as
/// equal. A null argument always compares as unequal.
/// </summary>
public class MonsterFilterData
{
    public enum DisplayOptions { Name, Attack, Defense, Critical }
    public enum SortingOptions { Element, Class, Power }
    
    public bool Ascending;

    public bool ShowSortingOptions;
    public bool ShowDisplayOptions;

    public SortingOptions SortBy;
    public DisplayOptions DisplayBy;

    public MonsterFilterData()
    {
    }

    public MonsterFilterData(MonsterFilterData otherData)
    {
        ShowSortingOptions = otherData.ShowSortingOptions;
        ShowDisplayOptions = otherData.ShowDisplayOptions;
        Ascending = otherData.Ascending;
        SortBy = otherData.SortBy;
        DisplayBy = otherData.DisplayBy;
    }

    public bool CompareSortingData(MonsterFilterData otherData)
    {
        if (otherData == null) return false;
        return SortBy == otherData.SortBy && Ascending == otherData.Ascending;
    }

    public bool CompareDisplayData(MonsterFilterData otherData)
    {
        if (otherData == null) return false;

        return DisplayBy == otherData.DisplayBy;
    }

    public bool IsEqualTo(MonsterFilterData otherData)
    {
        if (!CompareDisplayData(otherData))
        {
            return false;
        }
        if (!CompareSortingData(otherData))
        {
            return false;
        }

        return true;
    }
}
