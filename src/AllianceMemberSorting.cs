/*
 * Orders alliance members for sorting: a higher role type comes first, then a higher master level,
 * and ties fall back to ascending user id.
 */
using MM.Online;
using MM.Online.Models;

public static class AllianceMemberSorting
{
    public static int s_SortMembers(AllianceMember a, AllianceMember b)
    {
        var roleCompare = -a.GetRoleType().CompareTo(b.GetRoleType());
        if (roleCompare != 0)
            return roleCompare;

        var levelCompare = -a.MasterLevel.CompareTo(b.MasterLevel);
        if (levelCompare != 0)
            return levelCompare;

        return a.UserId.CompareTo(b.UserId);
    }
}
