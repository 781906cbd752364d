/*
 * Parses an artefact won in battle from its "id" and "i" keys and returns null unless both are
 * present; ServerBattleResult calls it for "capture_artefact".
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerCaptureArtefact
	{
		public long Identifier;
		public string ArtefactIdentifier;

		public static ServerCaptureArtefact CreateFromDataTree(IDictionary<string, object>dataTree)
		{
			long id;
			string monsterType;
			
			if (Helpers.TryGetTypedValue(dataTree, "id", out id) && 
			    Helpers.TryGetTypedValue(dataTree, "i", out monsterType))
			{
				return new ServerCaptureArtefact
				{
					Identifier = id,
					ArtefactIdentifier = monsterType					
				};
			}
			
			return null;
		}
	}
}
