/*
 * A block that clears the gems around it. Subclasses choose targets in FindMatches through the
 * Execute helpers, which append board gems to a shared match list. PopGems later takes this gem
 * out of the state's matches and plays the subclass launch effects. After a delay it pops the
 * remaining matches in a circle that grows outward from this gem, and pops this gem last. Power
 * gems caught in the circle are primed rather than popped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Blocks
{
	public class PowerGem : Block 
	{
		public PowerGemMatchEffect MatchEffect;
		public PowerGemLaunchEffect LaunchEffect;
		public enum GemMatchSize
		{		
			Small = 3,// 3x3
			Medium = 5, // 5x5
			Large = 7 // 7x7
		}
		public GemMatchSize MatchSize = GemMatchSize.Small;

		[Tooltip("How much the radius of the powergem's effect changes per second.")]
		public float EffectRadiusRateOfChange = 1f;

		public float DelayBeforePoppingGems = .2f;
		public float WaitTimeAfterPopped = .02f;

		protected Board m_board;

		private List<Gem> m_poppedGems = new List<Gem>();
		private float m_effectRadius;

		public string AudioTrigger;
		private AudioTriggerIDs m_audioTriggerIDs;
        
		public override Block Construct(Gem gem) 
		{
			Locked = true;
			m_board = SceneSingleton<Board>.Instance;
            m_audioTriggerIDs = AudioTriggerIDs.Instance;
			return base.Construct(gem);
		}

		public void Prime()
		{
			Gem.SetPrimed();
		}

		public List<Gem> ExecuteVerticalMatch(int column, List<Gem> gems)
		{
			var outGems = m_board.GetColumn(column);
			gems = ExecuteMatchGroup(gems, outGems);

			return gems;
		}

		public List<Gem> ExecuteLimitedVerticalMatch(int row, int col, int desiredReturnCount, List<Gem> gems)
		{
			var outGems = m_board.GetAboveAndBelow(row, col, desiredReturnCount);

			gems = ExecuteMatchGroup(gems, outGems);

			return gems;
		}

		public List<Gem> ExecuteHorizontalMatch(int row, List<Gem> gems)
		{
			var outGems = m_board.GetRow(row);

			gems = ExecuteMatchGroup(gems, outGems);

			return gems;
		}
		public List<Gem> ExecuteLimitedHorizontalMatch(int row, int col, int desiredReturnCount, List<Gem> gems)
		{
			var outGems = m_board.GetRightAndLeft(row, col, desiredReturnCount);

			gems = ExecuteMatchGroup(gems, outGems);

			return gems;
		}

		public List<Gem> ExecuteCrossMatch(int rowOffest, int columnOffest, List<Gem> gems)
		{
			gems = ExecuteVerticalMatch(m_gem.Column + columnOffest, gems);
			gems = ExecuteHorizontalMatch(m_gem.Row + rowOffest, gems);

			return gems;
		}

		public List<Gem> ExecuteLimitedCrossMatch(int row, int col, int desiredReturnCount, List<Gem> gems)
		{
			gems = ExecuteLimitedVerticalMatch(row, col, desiredReturnCount, gems);
			gems = ExecuteLimitedHorizontalMatch(row, col, desiredReturnCount, gems);

			return gems;
		}

		public List<Gem> ExecuteSquareMatch(int row, int col, int desiredReturnCount, List<Gem> gems)
		{
			List<Gem> outGems = m_board.GetAround(row, col, desiredReturnCount);
		
			gems = ExecuteMatchGroup(gems,outGems);

			return gems;
		}

		/// <summary>
		/// Adds each gem of gemGroup not already in gems and calls its Matched with the growing
		/// list, so a gem reached twice is matched once. The list is changed in place and returned.
		/// That is why the FindMatches overrides can drop the return value and callers still see
		/// the additions.
		/// </summary>
		public List<Gem> ExecuteMatchGroup(List<Gem> gems, List<Gem> gemGroup)
		{
			foreach (var gem in gemGroup)
			{
				if(!gems.Contains(gem))
				{
					gems.Add(gem);
					gem.Matched(gems);
				}
			}

			return gems;
		}

		public virtual MatchBounds GetMatchBounds()
		{
			return null;
		}

		public override IEnumerator PopGems(MatchingState.State state, Action<int> GemsPopped, float waitTimeMultiplier)
        {
            // Removing this gem first keeps the radius loop from popping it and lets that loop end
            // once only other gems remain; PopOriginal then pops it.
            state.Matches.Remove(m_gem);
			yield return LaunchEffects();

	        if (DelayBeforePoppingGems > 0f)
	        {
				yield return new WaitForSeconds(DelayBeforePoppingGems * waitTimeMultiplier);
			}

			yield return ExpandEffectsPopRadius(state, GemsPopped, waitTimeMultiplier);
			yield return PopOriginal(state, GemsPopped, waitTimeMultiplier);
		}

		public virtual IEnumerator LaunchEffects()
		{ 
			yield break;
		}

        private IEnumerator ExpandEffectsPopRadius(MatchingState.State state, Action<int> GemsPopped, float waitTimeMultiplier)
		{
			float waitUntilTime = Time.time;
			while (state.Matches.Count > 0)
			{
				// Each step grows the radius by a fiftieth of EffectRadiusRateOfChange and waits
				// 0.02 s times waitTimeMultiplier. With rate 1 and multiplier 1, the radius grows
				// 1 unit per second; with multiplier 2, half as fast.
				m_effectRadius += EffectRadiusRateOfChange * 0.02f;
				var gemsPopped = PopGemsWithinRadius(state, m_effectRadius);
				if (gemsPopped > 0)
				{
					state.TotalGemsPopped += gemsPopped;
					GemsPopped(gemsPopped);
				}

                // The target time is advanced from the previous target, not from when the wait
                // ended, so slow frames are caught up and do not stretch the total expansion.
                waitUntilTime += 0.02f * waitTimeMultiplier;
                yield return new WaitWhile(() => Time.time < waitUntilTime);
			}
		}

		private IEnumerator PopOriginal(MatchingState.State state, Action<int> GemsPopped, float waitTimeMultiplier)
		{
			if(m_gem.Block.Pop(state.PowerGemActivating))
			{				
				state.BeingDestroyed.Add(m_gem);

                var description = new GemDescriptor(m_gem);
                description.MatchedFromPowerGem = state.PowerGemActivating;
                state.RecentlyDestroyed.Add(description);
                var adjacentGems = m_board.GetAdjacent(description.Row, description.Column);

                for (int i = 0; i < adjacentGems.Count; ++i)
                {
                    adjacentGems[i].Block.Behaviour.AdjacentGemPopped(description);
                }

				++state.TotalGemsPopped;
			    GemsPopped(1);
				yield return new WaitForSeconds(WaitTimeAfterPopped * waitTimeMultiplier);
			}
		}

		/// <summary>
		/// Gems in range are gathered first and removed from state.Matches after the loop, so the
		/// index walk is not disturbed. Every gem in range leaves the list, including primed power
		/// gems and gems whose Pop returned false, but only successful pops are counted.
		/// </summary>
		private int PopGemsWithinRadius(MatchingState.State state, float radius)
		{
			if (state.Matches.Count == 0)
			{
				return 0;
			}

			int popped = 0;
			m_poppedGems.Clear();
			for(int i = 0; i < state.Matches.Count; ++i)
			{
				var gem = state.Matches[i];
				if(gem == m_gem)
					// skip because its handled after
					continue;
				if(WithinRange(gem, radius))
				{
					m_poppedGems.Add(gem);
					if(PopGem(state, gem))
					{
						++popped;
					}
				}
			}

			for (int i = 0; i < m_poppedGems.Count; ++i)
			{
				var gem = m_poppedGems[i];
				state.Matches.Remove(gem);
			}
			m_poppedGems.Clear();

			return popped;
		}

		/// <summary>
		/// Compares the squared distance, minus the square of a margin, with the squared radius.
		/// The margin is 0.6 of half a padded block, scaled by this gem's x scale. With BlockWidth
		/// 1, Padding 0 and scale 1, the margin is 0.3, so a gem 1 unit away is in range once 1 -
		/// 0.09 &lt; radius², i.e. radius above about 0.954.
		/// </summary>
		private bool WithinRange(Gem gem, float radius)
		{
			// block width * scale.x/2 = dist from center to edge * .6 because thats a good % 
			var blockWidth = (m_board.BlockWidth + m_board.Padding) / 2 * m_gem.transform.lossyScale.x * .6f;
			var disp = m_gem.transform.position - gem.transform.position;
			var disp2 = disp.sqrMagnitude;
			var disp3 = disp2 - blockWidth * blockWidth;
			return disp3 < radius * radius;
		}

		private bool PopGem(MatchingState.State state, Gem gem)
		{
			gem.Block.Matched = true;
			bool didPop = false;

            // A power gem that allows matching is primed once, tracked through PrimedPowerGems,
            // and yields false, so it is not counted as popped here.
            if (gem.Block is PowerGem && gem.Block.MatchingAllowed)
			{
				if (!state.PrimedPowerGems.Contains(gem))
				{
					var block = gem.Block as PowerGem;
					block.Prime();
					state.PrimedPowerGems.Add(gem);
				}
			}
			else if(gem.Block.Pop(state.PowerGemActivating))
			{
                didPop = true;
                // Each popped gem is queued for destruction and recorded with whether a power gem
                // was activating. Each adjacent gem's behaviour is then told of the pop.
                state.BeingDestroyed.Add(gem);

                var description = new GemDescriptor(gem);
                description.MatchedFromPowerGem = state.PowerGemActivating;
                state.RecentlyDestroyed.Add(description);
                var adjacentGems = m_board.GetAdjacent(description.Row, description.Column);

                for (int i = 0; i < adjacentGems.Count; ++i)
                {
                    adjacentGems[i].Block.Behaviour.AdjacentGemPopped(description);
                }

                AudioTriggerManager.Instance.TriggerAudio(m_audioTriggerIDs.Board.GemPop, gem.gameObject);            
			}
			return didPop;
		}

        public void PlayExplosionAudio()
        {
            AudioTriggerManager.Instance.TriggerAudio(AudioTrigger, Gem.gameObject);
        }
    }
}
