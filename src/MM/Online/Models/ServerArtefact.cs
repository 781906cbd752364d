/*
 * Represents a server-tracked artefact by its own id, its definition id and the id of the monster
 * holding it, built from a client Artefact or a server payload.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;
using UnityEngine;

namespace MM.Online.Models
{
	public class ServerArtefact
	{
		public long Identifier;
		public string ArtefactIdentifier;
		public long MonsterIdentifier;

		public ServerArtefact(long identifier, string artefactIdentifier, long monsterIdentifier)
		{
			Identifier = identifier;
			ArtefactIdentifier = artefactIdentifier;
			MonsterIdentifier = monsterIdentifier;
		}

		/// <summary>
		/// Identifier is not copied, so the instance keeps its identity while its definition and
		/// owner are replaced.
		/// </summary>
		public void UpdateFrom(ServerArtefact other)
		{
			ArtefactIdentifier = other.ArtefactIdentifier;
			MonsterIdentifier = other.MonsterIdentifier;
		}

		public static ServerArtefact CreateFromArtefact(Artefact artefact)
		{
			// -1 marks an artefact on no monster: an artefact whose MonsterDefinition is null
			// becomes (id, definition id, -1).
			var monIdentifier = -1L;
			if (artefact.MonsterDefinition != null)
			{
				monIdentifier = artefact.MonsterDefinition.Identifier;
			}

			return new ServerArtefact(artefact.Identifier, artefact.Definition.Identifier, monIdentifier);
		}

		public static ServerArtefact CreateFromDataTree(IDictionary<string, object> artefactData)
		{
			long identifier;
			string definitionIdentifier;
			long monId;

			// The monster key is optional and its result is ignored; only "id" and "i" decide
			// whether an instance is returned.
			Helpers.TryGetTypedValue(artefactData, "m", out monId);

			if (Helpers.TryGetTypedValue(artefactData, "id", out identifier) &&
			    Helpers.TryGetTypedValue(artefactData, "i", out definitionIdentifier))
			{
				return new ServerArtefact(identifier, definitionIdentifier, monId);
			}

			return null;
		}
	}
}
