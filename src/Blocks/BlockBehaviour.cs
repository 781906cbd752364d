using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{   
	/// <summary>
	/// A component that supports block gems in a number of ways.
	/// These behviours replicate, spread, or act when other gems are popped such as Lock gems.
	/// These behvaiours make gems act differently with destroyed.
	/// 
	/// Different inherited behaviours will need to override the desired lifecycle stages
	/// </summary>
	public class BlockBehaviour : ScriptableObject, IComparable<BlockBehaviour>
	{
		// Priority is used when applying multiple behaviours (such as infested) to apply them in a different order
		public int Priority;

		/// <summary>
		/// Whether or not the icon will spawn if the block gets destroyed some how not via pop
		/// </summary>
		public bool RootBehaviour = true;
        
		/// <summary>
		/// Icon to spawn. Could e.g. be a lock, or a pulsing duration
		/// </summary>
		public GameObject Icon;

		public GameObject SecondaryPopEffect;
		public Sprite SkillIcon;
		public string SkillType;
		public string SkillBehaviorIdentifier;

		[HideInInspector]
		protected Block m_owner;
		[HideInInspector]
		protected Skills.BoardSkill m_boardSkill;
		[HideInInspector]
		protected GameObject m_iconInstance;

		// The gem's state prior to this behaviour to be restored
		[HideInInspector]
		protected bool m_previouslyLocked;
		[HideInInspector]
		protected bool m_previouslyMatchingAllowed; 
		[HideInInspector]
		protected bool m_previouslyDisablePositioning;

		private AudioTriggerManager m_audioTriggerManager;
		/// <summary>
		/// Lazily fetched on first use, so a behaviour built before the scene singleton exists
		/// still finds it later.
		/// </summary>
		protected AudioTriggerManager m_audioManager
		{
			get
			{
				if (m_audioTriggerManager == null)
					m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;

				return m_audioTriggerManager;
			}
		}
		protected AudioTriggerIDs m_audioTriggerIDs;

		/// <summary>
		/// The waiting time after pop, it is used to make sure the pop animations finish playing
		/// </summary>
		[SerializeField] protected float m_popWaitTime = 0.3f;
		/// <summary>
		/// The wait time for spreads to happen
		/// </summary>
		[SerializeField] protected float m_spreadBehaviourWaitTime = 0.1f;

		/// <summary>
		/// Construct the behaviour to radiate from the owner block
		/// </summary>
		public virtual BlockBehaviour Construct(Block owner) 
		{
			// The owner must be set before the board skill and saved state are built, since both
			// read it.
			m_owner = owner;
			m_boardSkill = ConstructBoardSkill();

			m_audioTriggerIDs = AudioTriggerIDs.Instance;

			// State is saved before any subclass Construct changes Locked or MatchingAllowed, so a
			// restore undoes only this behaviour's changes.
			SaveBlockState();
			// Guarded against a second spawn: an icon already attached is kept, not duplicated.
			AttachIcon();
			return this;
		}

		/// <summary>
		/// Constructs a board skill for subsequent block behaviours to use.
		/// </summary>
		public Skills.BoardSkill ConstructBoardSkill()
		{
			return new Skills.BoardSkill().Construct(m_owner, this.SkillBehaviorIdentifier);
		}

		/// <summary>
		/// Saving the state of the gem before the behaviour is applied
		/// </summary>
		public void SaveBlockState()
		{
			// Only these three flags are saved; anything else a subclass changes is not undone by
			// RestoreBlockState.
			m_previouslyLocked = m_owner.Locked;
			m_previouslyMatchingAllowed = m_owner.MatchingAllowed;
			m_previouslyDisablePositioning = m_owner.Gem.DisablePositioning;
		}
        
		/// <summary>
		/// Rests the block state to how it was prior to the behaviour.
		/// </summary>
		public void RestoreBlockState()
		{
			// Matched is always cleared on restore, whatever its value was when the state was
			// saved.
			m_owner.Matched = false;
			m_owner.Locked = m_previouslyLocked;
			m_owner.MatchingAllowed = m_previouslyMatchingAllowed;
			m_owner.Gem.DisablePositioning = m_previouslyDisablePositioning;
		}

		public virtual void AttachIcon()
		{
			if (this.Icon != null && m_iconInstance == null)
			{
				m_iconInstance = SceneSingleton<ObjectPool>.Instance.Spawn(this.Icon, m_owner.Gem.OverlayLocator.transform, true);
			}
		}

		/// <summary>
		/// Removes the icon from the scene.
		/// </summary>
		public void DetachIcon()
		{
			if (m_iconInstance != null)
			{
				SceneSingleton<ObjectPool>.Instance.Despawn(m_iconInstance);
				// The field is cleared so a later DetachIcon or ReparentIcon does nothing rather
				// than touch a pooled object.
				m_iconInstance = null;
			}
		}

		public void DetachIcon(float delay)
		{
			if (m_iconInstance != null)
			{
				SceneSingleton<ObjectPool>.Instance.Despawn(m_iconInstance, delay);
				// Cleared at once even though despawn is delayed, so the icon now belongs to the
				// pool timer, not to this behaviour.
				m_iconInstance = null;
			}
		}

		/// <summary>
		/// Removes the behaviour icon from the gem and places it in the correct part of the scene
		/// so that it can span off of the gem and live be activated or animated whilst the gem can be popped.
		/// </summary>
		public void ReparentIcon()
		{
			if (m_iconInstance != null)
			{
				// Moving the icon under the gem parent keeps it alive while the gem object is
				// destroyed.
				m_iconInstance.transform.SetParent(SceneSingleton<GemFactory>.Instance.GemPerant.transform, true);
			}
		}

		/// <summary>
		/// Pop the behaviour on this gem.
		/// 
		/// This method begins a coroutine to play pop animation and destroy behaviour/gem.
		/// 
		/// </summary>
		public virtual bool Pop(bool fromPowerGem = false)
		{
			// The coroutine runs on the gem, so it stops if the gem object is destroyed early.
			m_owner.Gem.StartCoroutine(PopCoroutine());

			return true;
		}

		/// <summary>
		/// Popping a gem is a coroutine that plays any pop animation for the gem
		/// </summary>
		public virtual IEnumerator PopCoroutine() 
		{
			SkillFX();
			m_owner.Gem.SetPop();
			// Waiting lets the pop animation finish before the gem object is destroyed.
			yield return new WaitForSeconds(m_popWaitTime);

			DetachIcon();
			DestroyGem();
		}

		public virtual void SkillFX()
		{
			if (this.SecondaryPopEffect != null)
			{
				Vector3 position = m_owner.Gem.transform.position;

				SceneSingleton<ObjectPool>.Instance.Spawn(SecondaryPopEffect, position, SecondaryPopEffect.transform.rotation, true);
			}
		}

		/// <summary>
		/// Destroys the entire gem and addtional clean up
		/// </summary>
		public void DestroyGem()
		{
			// The behaviour is removed and state restored before the gem leaves the board, so the
			// block holds no stale behaviour.
			DestroyBehaviour();
			SceneSingleton<Board>.Instance.DestroyGem(m_owner.Gem);
			GameObject.Destroy(m_owner.Gem.gameObject);
		}

		/// <summary>
		/// Destroy the behaviour. Reverses state change in the gem caused by the behaviour
		/// </summary>
		public virtual void DestroyBehaviour()
		{
			DetachIcon();
			RestoreBlockState();
			m_owner.RemoveBehaviour(this);
		}

		/// <summary>
		/// The compararer used to determine the priority of a list of behaviours.
		/// Lower numbers have higher priority and will be done before higher numbers
		/// </summary>
		public int CompareTo(BlockBehaviour other)
		{
			// Ascending order: a behaviour with priority 1 sorts before one with priority 5.
			return Priority.CompareTo(other.Priority);
		}

		/// <summary>
		/// If a behaviour is inheritable it will be adjusted to be replicated and spread to near by gems.
		/// 
		/// This coroutien would get those other gems to replicae behaviours.
		/// </summary>
		public virtual IEnumerator SpreadBehaviour()
		{
			// Only a power gem spreads its behaviour; on a plain block this coroutine ends without
			// waiting.
			if (m_owner is PowerGem)
			{
				// Let behaviours spread to other gems involved in match

				List<Gem> matched = new List<Gem>();
				m_owner.FindMatches(matched, false);

				Board board = SceneSingleton<Board>.Instance;
				// Matches are filtered through the board before any behaviour is copied onto them.
				board.FilterMatches(matched);
				for (int i = 0; i < matched.Count; ++i)
				{
					// Spread gem types only to regular layout blocks and avoid gems that have pre-existing behaviours
					Gem gem = matched[i];
					// Skips the source gem, other power gems and blocks already holding a special
					// behaviour, so nothing is overwritten.
					if (gem != m_owner.Gem && !(gem.Block is PowerGem) && !gem.Block.HasSpecialBehaviour)
					{
						// Clone an instance of this behaviour into the receiving block
						gem.Block.Behaviour = ReplicateBehaviour(gem.Block);
					}
				}

				// The pause gives spread visuals time before popping goes on.
				yield return new WaitForSeconds(m_spreadBehaviourWaitTime);
			}
		}

		public virtual BlockBehaviour ReplicateBehaviour(Block owner)
		{
			// The base replicates as a plain BlockBehaviour; subclasses override this to copy
			// their own type.
			return SceneSingleton<GemFactory>.Instance.InstantiateBehaviour<BlockBehaviour>().Construct(owner);
		}

		/// <summary>
		/// Called before monsters act UI, (Damage, Heal)
		/// </summary>
		public virtual void PreBoardPhase(){}

		/// <summary>
		/// Called at the beginning of the monster battle
		/// </summary>
		public virtual IEnumerator BoardPhase()
		{
			// Applies the nominated behaviour.
			m_owner.ApplyNominatedBehaviour();
			yield break;
		}

		/// <summary>
		/// Called prior to any gem popped from activating the behaviour.
		/// </summary>
		public virtual IEnumerator PreGemsPopped()
		{
			yield break;
		}

		/// <summary>
		/// Called when an adjacent gem has been destroyed through poppping.
		/// </summary>
		public virtual void AdjacentGemPopped(GemDescriptor gemsPopped){}
	}
}
