/*
 * Holds alliance vault and raid battle data parsed from server data trees.
 * AllianceVaultEventContext reads the attack count, material and end time from "ac", "m" and "et".
 * AllianceRaidBattleContext reads material from "a" and the end time from "et". Both convert the
 * epoch end stamp to UTC through Helpers.EpochTimeToUTCTime. VaultBattleState only carries a
 * battle phase.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;
using Fabric;
using System;
using System.Collections;
using MelriLor;

namespace MM.Online {
  public class VaultBattleState {
    public RaidBattlePhase Phase;
  }
}

namespace MM.Online
{
  public class AllianceVaultEventContext
  {
    /// <summary>
    /// Private setters leave LoadFromDataTree as the only place these values are assigned.
    /// </summary>
    public long AttackedCount { get; private set; }
    public long Material { get; private set; }
    public DateTime EndTime { get; private set; }

    public static AllianceVaultEventContext LoadFromDataTree( IDictionary<string, object> tree ) {
      long remaining;
      long materialRemaining;
      long endtimestamp;

      // None of the three lookup results is checked, so missing keys do not stop construction.
      Helpers.TryGetTypedValue( tree, "ac", out remaining );
      Helpers.TryGetTypedValue( tree, "m", out materialRemaining );
      Helpers.TryGetTypedValue( tree, "et", out endtimestamp );

      return new AllianceVaultEventContext {
        AttackedCount = remaining,
        Material = materialRemaining,
        EndTime = Helpers.EpochTimeToUTCTime( endtimestamp )
      };
    }

  }

  public class AllianceRaidBattleContext {

    public long Material;
    public DateTime EndTime;

    public static AllianceRaidBattleContext LoadFromDataTree( IDictionary<string, object> tree ) {
      long materialRemaining;
      long endtimestamp;

      // Material comes from key "a" here, not "m" as in the vault event context.
      Helpers.TryGetTypedValue( tree, "a", out materialRemaining );
      Helpers.TryGetTypedValue( tree, "et", out endtimestamp );

      return new AllianceRaidBattleContext {
        Material = materialRemaining, 
        EndTime = Helpers.EpochTimeToUTCTime( endtimestamp )
      };
    }

  }

}
