/*
 * Tracks which monsters the player has picked for a raid, up to PlayerMonsterCount. Changes are
 * announced through its Action fields. Adding checks availability, capacity and duplicates.
 * Removing is allowed only while CurrentState is Player. After the details window closes, picks
 * that are no longer available are dropped and ContextRefreshed fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MelriLor;
using UnityEngine;

public class RaidMonsterSelectContext : MonoBehaviour {

  public enum State {
    None,
    Player
  }

  /// <summary>
  /// Each event starts with an empty delegate, so invoking it needs no null check even with no
  /// subscribers.
  /// </summary>
  public Action<MonsterDefinition> MonsterAdded = delegate( MonsterDefinition a ) { };
  public Action<MonsterDefinition> MonsterRemoved = delegate( MonsterDefinition a ) { };
  public Action<State> ContextChanged = delegate( State a ) { };
  public Action<State> ContextRefreshed = delegate ( State a ) { };

  public int PlayerMonsterCount = 3;

  [HideInInspector]
  public List<MonsterDefinition> PlayerMonsters = new List<MonsterDefinition>();

  private State m_currentState;

  public State CurrentState {
    get {
      return m_currentState;
    }

    set {
      m_currentState = value;
      // Setting the state always raises ContextChanged, even when the value is unchanged.
      ContextChanged( m_currentState );
    }
  }

  void OnEnable() {
  }

  void OnDisable() {
    // Clears the picks without raising MonsterRemoved for each one.
    PlayerMonsters.Clear();
  }

  public bool AddPlayerMonster( MonsterDefinition monster ) {
    // Example: with PlayerMonsterCount 3 and three picks held, a fourth available monster is
    // refused and false is returned. Adding does not check CurrentState.
    if( IsMonsterAvailable( monster )
      && PlayerMonsters.Count < PlayerMonsterCount
      && !PlayerMonsters.Exists( x => x == monster ) ) {
      PlayerMonsters.Add( monster );
      MonsterAdded( monster );

      return true;

    }

    return false;
  }

  public bool RemovePlayerMonster( MonsterDefinition monster ) {
    if( CurrentState != State.Player ) {
      return false;
    }

    if( PlayerMonsters.Remove( monster ) ) {
      MonsterRemoved( monster );
      return true;
    }

    return false;
  }

  public void OnMonsterPortraitHeld( MonsterPortrait portrait ) {
    StartCoroutine( ShowMonsterDetailsCoroutine( portrait.Monster ) );
  }

  private IEnumerator ShowMonsterDetailsCoroutine( MonsterDefinition definition ) {
    UMonsterDetailsContext detailsContext = new UMonsterDetailsContext();
    detailsContext.Selected = definition;
    detailsContext.Monsters = new List<UIMonsterDetailsData>( PlayerMonsters.Count );

    for( int i = 0; i < PlayerMonsters.Count; i++ ) {
      detailsContext.Monsters.Add(
        new UIMonsterDetailsData( PlayerMonsters[ i ],
          true, false, true, true ) );
    }

    Window window = WindowManager.Show<UMonsterDetailsContext>( "MonsterDetails", detailsContext );

    yield return new WaitUntil( delegate {
      return !window.Showing;
    } );
    // Iterates backwards so removals do not shift the indices still to be visited.
    // RemovePlayerMonster does nothing outside the Player state.
    for( int i = PlayerMonsters.Count - 1; i >= 0; i-- ) {
      MonsterDefinition monster = PlayerMonsters[ i ];
      if( !IsMonsterAvailable( monster ) ) {
        RemovePlayerMonster( monster );
      }
    }
    ContextRefreshed( CurrentState );
  }

  private bool IsMonsterAvailable( MonsterDefinition monster ) {
    // A monster is usable only if it is not defending the vault, not training, and has health
    // other than zero.
    bool available = !monster.IsDefendingVault
        && !MonsterEvolution.IsTraining( monster )
        && monster.Health != 0;

    return available;
  }

}
