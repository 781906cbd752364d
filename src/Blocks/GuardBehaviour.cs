using System.Collections;
using UnityEngine;

namespace Blocks 
{
	public class GuardBehaviour : BlockBehaviour
	{
		public override bool Pop(bool fromPowerGem)
		{
			if (m_boardSkill != null)
			{
				// Guards don't have a supporting effect, they belong to the user.
				m_boardSkill.Cast( false );
			}

			return base.Pop(fromPowerGem);
		}

		/// <summary>
		/// Spread behaviours to surrounding gems prior to popping
		/// </summary>
		public override IEnumerator PreGemsPopped()
		{
			yield return SpreadBehaviour();
		}

		public override BlockBehaviour ReplicateBehaviour(Block owner)
		{
			// RootBehaviour stays true on copies, so every guard gem uses the base pop.
			return SceneSingleton<GemFactory>.Instance.InstantiateBehaviour<GuardBehaviour>().Construct(owner);
		}
	}
}
