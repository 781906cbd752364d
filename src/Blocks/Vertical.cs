/*
 * A power gem that clears a band of Columns whole columns around its own and plays a rotated
 * launch effect in each of those columns on its own row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	public class Vertical : PowerGem
	{
		public int Columns = 1;
		
		public override void FindMatches(List<Gem> gems, bool matchAdjacent)
		{
			// Columns / 2 is integer division, so for gem column 5, Columns 3 covers 4, 5, 6, and
			// Columns 2 covers 4, 5.
			int centerColumn = m_gem.Column - Columns / 2;
			for (int i = 0; i < Columns; ++i)
			{					
				gems = ExecuteVerticalMatch(centerColumn + i, gems);
			}
		}

		public override MatchBounds GetMatchBounds()
		{
			return new MatchBounds().FromColumns(Columns);
		}
			
		/// <summary>
		/// Offsets alternate outward from the centre. For Columns 1 to 5, the first Columns entries
		/// name the same columns FindMatches clears; for example, Columns 2 gives 0, -1, matching 5
		/// and 4.
		/// </summary>
		private static readonly int[] ColumnOffsets = { 0, -1, 1, -2, 2 };

		public override IEnumerator LaunchEffects()
		{
			var bounds = GetMatchBounds();
			for(int i = 0; i < Columns; ++i)
			{
				var gem = m_board.GetAtPosition(m_gem.Column + ColumnOffsets[i], m_gem.Row);
				if (gem != null)
				{
					var instance =  (GameObject)Instantiate(LaunchEffect.gameObject);
					instance.transform.SetParent(gem.transform, false);

					instance.transform.Rotate (Vector3.forward, 90, Space.World);

					var component = instance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
					component.PlayEffect();
				}
			}

			PlayExplosionAudio();
			yield break;
		}
	}
}
