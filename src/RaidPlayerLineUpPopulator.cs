/*
 * Fills the raid line-up slots with portraits that follow a MonsterSelectContext. OnEnable
 * subscribes to the context's events and then feeds it the attackers from
 * AllianceService.RaidBattleState. Each accepted add fires MonsterAdded, which puts a portrait
 * into the first empty slot. Clicking a portrait removes its monster from the context, and the
 * resulting MonsterRemoved clears that slot.
 */
using System;
using System.Collections.Generic;
using Definitions;
using MM.Online;
using MelriLor;
using UnityEngine;

public class RaidPlayerLineUpPopulator : MonoBehaviour {

  public List<MonsterSelectSlot> PlayerSlots;
  public MonsterPortrait MonsterPortaitPrefab;
  public MonsterSelectContext Context;

  public void OnEnable() {
    // Subscribing before adding the attackers is needed, or the attackers added below would get no
    // portraits.
    Context.MonsterAdded += OnMonsterAdded;
    Context.MonsterRemoved += OnMonsterRemoved;
    Context.ContextChanged += OnContextChanged;

    AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
    for( int i = 0; i < allianceService.RaidBattleState.Attackers.Count; i++ ) {
      MonsterDefinition definition = MonsterFactory.CreateMonsterDefinition( allianceService.RaidBattleState.Attackers[ i ] );

      // The context may refuse an attacker that is unavailable, a duplicate, or over capacity.
      Context.AddPlayerMonster( definition );
    }
  }

  public void OnDisable() {
    Context.MonsterAdded -= OnMonsterAdded;
    Context.MonsterRemoved -= OnMonsterRemoved;
    Context.ContextChanged -= OnContextChanged;

    // Slots are cleared after unsubscribing, so the context's list is not changed by this.
    ClearLineUp();
  }

  public void ClearLineUp() {
    PlayerSlots.ForEach( slot => slot.Clear() );
  }

  public MonsterSelectSlot FindFreePlayerSlot() {
    return PlayerSlots.Find( x => x.Empty );
  }

  private MonsterPortrait CreatePortrait( GameObject parent, MonsterDefinition definition ) {
    MonsterPortrait portrait = (MonsterPortrait)Instantiate( MonsterPortaitPrefab );
    portrait.Monster = definition;
    portrait.Clicked += OnMonsterPortraitClicked;
    portrait.InformationClicked += Context.OnMonsterPortraitHeld;
    if( parent ) {
      // With worldPositionStays false, the portrait takes its layout relative to the slot rather
      // than keeping its world position.
      portrait.transform.SetParent( parent.transform, false );
    }

    return portrait;
  }


  private void OnMonsterAdded( MonsterDefinition definition ) {
    MonsterSelectSlot slot = FindFreePlayerSlot();
    // When every slot is full, the monster stays in the context but gets no portrait.
    if( slot != null ) {
      MonsterPortrait portrait = CreatePortrait( slot.PortraitHolder, definition );
      slot.SetMonster( portrait );
    }
  }

  private void OnMonsterRemoved( MonsterDefinition definition ) {
    MonsterSelectSlot slot = PlayerSlots.Find( x => x.Contains( definition ) );

    if( slot != null ) {
      slot.Clear();
    }
  }

  private void OnContextChanged( MonsterSelectContext.State state ) {
    for( int i = 0; i < PlayerSlots.Count; i++ ) {
      // Slots are active only in the Player state and are hidden for every other state.
      PlayerSlots[ i ].SetActive( state == MonsterSelectContext.State.Player );
    }
  }

  private void OnMonsterPortraitClicked( MonsterPortrait portrait ) {
    Context.RemovePlayerMonster( portrait.Monster );
  }

}
