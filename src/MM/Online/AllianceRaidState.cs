/*
 * Builds a raid state from a server data tree, reading the phase from "p" and the attacking
 * monsters from "m".
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online
{
  public class AllianceRaidState
  {
    public RaidBattlePhase Phase;
    public List<ServerMonster> Attackers;

    public static AllianceRaidState CreateFromDataTree( IDictionary<string, object> dataTree ) {
      long phase;
      // The success flag is ignored, so Phase is whatever value the helper leaves in phase.
      Helpers.TryGetTypedValue(dataTree, "p", out phase);

      List<object> monsters;
      List<ServerMonster> activeMonsters = new List<ServerMonster>();

      if (Helpers.TryGetTypedValue(dataTree, "m", out monsters)) {
        foreach( object monster in monsters ) {
          // Entries that are not string-keyed dictionaries reach ServerMonster.CreateFromDataTree
          // as null through the as cast.
          activeMonsters.Add( ServerMonster.CreateFromDataTree( monster as Dictionary<string, object> ) );
        }
      }
      // Attackers is never null; a missing "m" gives an empty list.
      return new AllianceRaidState {
        Phase = (RaidBattlePhase)phase,
        Attackers = activeMonsters
      };
    }
  }
}
