/*
 * Keeps the player's artefacts as a list and merges server updates into it by artefact identifier.
 * Each update looks up the artefact's definition in the monster database and links the artefact to
 * one of the player's monsters. It then raises sold, attached or detached callbacks for listeners.
 * The batch and equip handlers also clear the artefact inventory's active-request flag when they
 * finish.
 */
using System;
using System.Collections.Generic;

using MM.Online.Models;
using Definitions;
using MelriLor.Core;

public class PlayerStateArtefacts : List<Artefact>
{
	public Action<Artefact> ArtefactSold = (Artefact a) => {};
	public Action<Artefact> ArtefactAttached = (Artefact a) => {};
	public Action<Artefact, MonsterDefinition> ArtefactDetached = (Artefact a, MonsterDefinition b) => {};

	private PlayerState m_state;

	public PlayerStateArtefacts( PlayerState state )
	{
		m_state = state;
	}

	public void OnServerArtefacts( List<ServerArtefact> serverArtefacts )
	{
		MonstersDatabase database = MonstersDatabase.Instance;
		for ( int i = 0; i < serverArtefacts.Count; ++i )
		{
			ServerArtefact serverArtefact = serverArtefacts[i];

			// Matching is by Identifier with a linear search, and only the first match is updated.
			// Artefacts missing from the incoming batch are kept, not removed.
			Artefact existing = this.Find( a => a.Identifier == serverArtefact.Identifier );
			MonsterDefinition existingMonster = null;

			// A monster identifier of -1 means the artefact is not equipped, so existingMonster
			// stays null and an update below clears any earlier monster link.
			if ( serverArtefact.MonsterIdentifier != (long)-1 )
			{
				// Assign existing monster here
				existingMonster = m_state.Monsters.Find( m => m.Identifier == serverArtefact.MonsterIdentifier );
			}

			if ( existing != null )
			{
				// Update
				existing.Identifier = serverArtefact.Identifier;
				existing.Definition = database.GetArtefact( serverArtefact.ArtefactIdentifier );
				existing.MonsterDefinition = existingMonster;
			}
			else
			{
				// Create
				existing = new Artefact( serverArtefact.Identifier, MonstersDatabase.Instance.GetArtefact( serverArtefact.ArtefactIdentifier ), existingMonster );
				Add( existing );
			}

			if ( existingMonster != null )
			{
				// This keeps the monster-side link in step with the artefact-side link set just
				// above.
				existingMonster.Artefact = existing.Definition;
			}
		}

		// Request over!
		ArtefactsInventory.Instance.ActiveRequest = false;
	}

	public void OnServerArtefactEquipped( ServerArtefact serverArtefact )
	{
		MonstersDatabase database = MonstersDatabase.Instance;

		Artefact existing = this.Find( a => a.Identifier == serverArtefact.Identifier );
		
		if ( existing != null )
		{
			MonsterDefinition previousMonster = existing.MonsterDefinition;

			existing.Identifier = serverArtefact.Identifier;
			existing.Definition = database.GetArtefact( serverArtefact.ArtefactIdentifier );
			existing.MonsterDefinition = m_state.Monsters.Find( m => m.Identifier == serverArtefact.MonsterIdentifier );

			// A null result after the lookup means the server reports the artefact on no known
			// monster, so it counts as a detach, and the monster captured before the update is
			// passed on. An unknown artefact identifier raises neither callback.
			if ( existing.MonsterDefinition == null )
			{
				// This a detached artefact
				ArtefactDetached( existing, previousMonster );
			}
			else
			{
				// Fire off to the custom handler
				ArtefactAttached( existing );
			}
		}

		// Request over!
		ArtefactsInventory.Instance.ActiveRequest = false;
	}

	public void OnServerArtefactSold( ServerArtefact serverArtefact )
	{
		MonstersDatabase database = MonstersDatabase.Instance;
		Artefact existing = this.Find( a => a.Identifier == serverArtefact.Identifier );
		
		if ( existing != null )
		{
			this.Remove( existing );
			// The removed object is still passed to listeners so they can react to what was sold.
			ArtefactSold( existing );
		}
	}
}
