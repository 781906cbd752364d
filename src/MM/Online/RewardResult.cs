using UnityEngine;
using System.Collections.Generic;

using MM.Online.Models;
using MelriLor.FenbeLio;

namespace MM.Online 
{
	/// <summary>
	/// Holds the monster and artefact rewarded by a server response.
	/// </summary>
	public class RewardResult
	{
		/// <summary>
		/// Rewarded monster, if any
		/// </summary>
		public ServerMonster Monster
		{ get; private set; }

		/// <summary>
		/// Rewarded artefact, if any
		/// </summary>
		public ServerArtefact Artefact
		{ get; private set; }

		public RewardResult()
		{}

		/// <summary>
		/// Reads the first rewarded monster and artefact from the response data.
		/// </summary>
		public void Populate( Request r )
		{
			// This is a concrete List, not IList, so a response list of another type is not
			// matched and stays unset.
			List<object> monsters;
			if ( r.ResponseData.TryGetTypedValue( "monsters", out monsters ) && monsters.Count > 0 )
			{
				// Only the first monster and the first artefact are kept; either property can
				// remain null.
				var monsterDataTree = monsters[0] as Dictionary<string, object>;
				if ( monsterDataTree != null )
				{
					Monster = ServerMonster.CreateFromDataTree( monsterDataTree );
				}
			}

			List<object> artefacts;
			if ( r.ResponseData.TryGetTypedValue( "artefacts", out artefacts ) && artefacts.Count > 0 )
			{
				var artefactDataTree = artefacts[0] as Dictionary<string, object>;
				if ( artefactDataTree != null )
				{
					Artefact = ServerArtefact.CreateFromDataTree( artefactDataTree );
				}
			}
		}
	}
}
