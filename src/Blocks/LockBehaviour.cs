using UnityEngine;

namespace Blocks
{
	/// <summary>
	/// LockBehaviour.
	/// </summary>
	public class LockBehaviour : BlockBehaviour
	{
		public GameObject LockBreakPrefab;

		public override BlockBehaviour Construct(Block owner)
		{
			base.Construct(owner);

			owner.Locked = true;
			owner.MatchingAllowed = false;

			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutLockApplied, m_iconInstance);
			return this;
		}

		public override bool Pop(bool fromPowerGem = false)
		{
			// The lock icon is despawned before the break prefab takes its place.
			DetachIcon();

			// start break animation for lock, lock a new lock break animation. Parent it to the gem.
			m_iconInstance = SceneSingleton<ObjectPool>.Instance.Spawn(LockBreakPrefab, m_owner.Gem.OverlayLocator.transform, true);
			ReparentIcon();

			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutLockRemoved, m_iconInstance);

			// Wait for pop animation to finish.
			DetachIcon(2); // Wait some sec for full animation of popout

			RestoreBlockState();
			m_owner.RemoveBehaviour(this);

			// Returns false: the gem is only unlocked, not destroyed.
			return false;
		}

		public override string ToString ()
		{
			return string.Format ("[LockBehaviour]");
		}
	}
}
