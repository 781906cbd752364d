using Definitions;
using MelriLor;
using UnityEngine;
using MM.Online;

/// <summary>
/// Stores a per-monster selected skill index in PlayerPrefs under the key "selected_" plus the
/// monster identifier.
/// </summary>
public static class SelectedSkillPersistency {

  private static string GetKey( string monsterId ) {
    return string.Format( "selected_{0}", monsterId );
  }

  public static int GetIndex( MonsterDefinition definition ) {
    string key = GetKey( definition.MonsterIdentifier );
    // PlayerPrefs.GetInt returns 0 for a key that was never set, so unsaved monsters default to
    // index 0.
    return PlayerPrefs.GetInt( key );
  }

  public static void SetIndex( MonsterDefinition definition, int value ) {
    string key = GetKey( definition.MonsterIdentifier );
    PlayerPrefs.SetInt( key, value );
  }

}
