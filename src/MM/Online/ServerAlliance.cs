using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online
{
  /// <summary>
  /// This is the class the matching service request uses to construct a list of matched alliances
  /// </summary>
  public class ServerAlliance
  {
    public long Id { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public string Language { get; private set; }
    public string Region { get; private set; }
    public long MemberCount { get; private set; }
    public long MemberCap { get; private set; }
    public bool InviteOn { get; private set; }
    /// <summary>
    /// Searching only
    /// </summary>
    public long League { get; private set; }
    /// <summary>
    /// Searching only
    /// </summary>
    public long Lvl { get; private set; }
    /// <summary>
    /// Searching only
    /// </summary>
    public FactionType FactionType { get; private set; }

    /// <summary>
    /// These two props are needed so the alliance details are consistent between search and my alliance
    /// </summary>
    public long Level { get; private set; }
    public long Exp { get; private set; }

    public long MaxLevel { get; private set; }

    /// <summary>
    /// Static constructor from network data tree
    /// </summary>
    /// <param name="dataTree"></param>
    /// <returns></returns>
    public static ServerAlliance CreateFromDataTree(IDictionary<string, object> dataTree)
    {
      var alliance = new ServerAlliance();

      long id;
      Helpers.TryGetTypedValue(dataTree, "id", out id);
      alliance.Id = id;

      string name;
      Helpers.TryGetTypedValue(dataTree, "n", out name);
      alliance.Name = name;

      string description;
      Helpers.TryGetTypedValue(dataTree, "d", out description);
      alliance.Description = description;

      string language;
      Helpers.TryGetTypedValue(dataTree, "l", out language);
      alliance.Language = language;

      string region;
      Helpers.TryGetTypedValue(dataTree, "r", out region);
      alliance.Region = region;

      long memberCount;
      Helpers.TryGetTypedValue(dataTree, "mc", out memberCount);
      alliance.MemberCount = memberCount;

      long memberCap;
      Helpers.TryGetTypedValue(dataTree, "c", out memberCap);
      alliance.MemberCap = memberCap;

      long inviteOn;
      Helpers.TryGetTypedValue(dataTree, "i", out inviteOn);
      // Only a value of exactly 1 turns invites on; any other number, and a missing key, mean off.
      alliance.InviteOn = inviteOn == 1;

      long level;
      Helpers.TryGetTypedValue(dataTree, "lvl", out level);
      alliance.Level = level;

      long xp;
      Helpers.TryGetTypedValue(dataTree, "xp", out xp);
      alliance.Exp = xp;

      long faction;
      Helpers.TryGetTypedValue(dataTree, "f", out faction);
      // The raw number is cast without a range check, so an unknown value gives a FactionType that
      // has no named member.
      alliance.FactionType = (FactionType)faction;

      long maxLevel;
      Helpers.TryGetTypedValue(dataTree, "maxlvl", out maxLevel);
      alliance.MaxLevel = maxLevel;

      // League is not read from the reply; every alliance built here gets 1.
      alliance.League = 1;

      return alliance;
    }
  }
}
