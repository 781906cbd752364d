/*
 * Stores gem and power gem definitions plus a list of block behaviour templates, and looks them up
 * by element, identifier, skill type or exact runtime type. Behaviour lookups fall back to a
 * default behaviour when no template matches. The Instantiate methods return fresh copies, while
 * GetBehaviour returns the shared template itself. InstantiateHighestPriorityBehaviour scans from
 * the end of the list, so it depends on SortBehaviours having ordered it first.
 */
using Blocks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Definitions
{
	public class GemDatabase : ScriptableObject
	{
		[SerializeField, Header("Behaviours")]
		private BlockBehaviour m_defaultBehaviour;
		public List<GemDefinition> Gems = new List<GemDefinition>();
		public List<PowerGemDefinition> PowerGems = new List<PowerGemDefinition>();
		[SerializeField]
		private List<BlockBehaviour> m_behaviours = new List<BlockBehaviour>();
		public PowerGemDefinition GetPowerGemDefinition(string identifier)
		{
			// List.Find returns the first match or the default value when none matches, so an
			// unknown identifier yields no definition instead of throwing.
			PowerGemDefinition result = this.PowerGems.Find((PowerGemDefinition g) => g.Identifier == identifier);
			return result;
		}
		public GemDefinition GetGemDefinition(Element.Type element)
		{
			GemDefinition result = this.Gems.Find((GemDefinition g) => g.Element == element);
			return result;
		}
		public void SortBehaviours()
		{
			if (this.m_behaviours != null)
			{
				// Sort with no comparer uses the default comparer, so BlockBehaviour must be
				// comparable; the resulting order is what the highest-priority lookup treats as
				// priority.
				this.m_behaviours.Sort();
			}
		}
		public BlockBehaviour InstantiateBehaviour<T>() where T : BlockBehaviour
		{
			for (int i = 0; i < this.m_behaviours.Count; i++)
			{
				BlockBehaviour blockBehaviour = this.m_behaviours[i];
				// Matching is by exact runtime type, so a subclass of T does not count as a match.
				if (blockBehaviour.GetType() == typeof(T))
				{
					return UnityEngine.Object.Instantiate<BlockBehaviour>(blockBehaviour);
				}
			}
			return UnityEngine.Object.Instantiate<BlockBehaviour>(this.m_defaultBehaviour);
		}
		public BlockBehaviour InstantiateBehaviour(Type behaviourClass)
		{
			for (int i = 0; i < this.m_behaviours.Count; i++)
			{
				BlockBehaviour blockBehaviour = this.m_behaviours[i];
				if (blockBehaviour.GetType() == behaviourClass)
				{
					return UnityEngine.Object.Instantiate<BlockBehaviour>(blockBehaviour);
				}
			}
			return UnityEngine.Object.Instantiate<BlockBehaviour>(this.m_defaultBehaviour);
		}
		public BlockBehaviour InstantiateHighestPriorityBehaviour(List<Type> selectedBehaviours)
		{
			// Walks backwards so the last matching entry in the sorted list wins; with matches at
			// indices 1 and 3, the template at 3 is copied.
			for (int i = this.m_behaviours.Count - 1; i >= 0; i--)
			{
				BlockBehaviour blockBehaviour = this.m_behaviours[i];
				if (selectedBehaviours.Contains(blockBehaviour.GetType()))
				{
					return UnityEngine.Object.Instantiate<BlockBehaviour>(blockBehaviour);
				}
			}
			return UnityEngine.Object.Instantiate<BlockBehaviour>(this.m_defaultBehaviour);
		}
		public BlockBehaviour GetBehaviour(string skillType)
		{
			BlockBehaviour result = this.m_behaviours.Find((BlockBehaviour b) => b.SkillType == skillType);
			return result;
		}
		public BlockBehaviour GetBehaviour<T>() where T : BlockBehaviour
		{
			for (int i = 0; i < this.m_behaviours.Count; i++)
			{
				BlockBehaviour blockBehaviour = this.m_behaviours[i];
				if (blockBehaviour.GetType() == typeof(T))
				{
					return blockBehaviour;
				}
			}
			// Unlike the Instantiate methods, this returns the shared template or default itself,
			// not a copy, so changes to it are seen by every caller.
			return this.m_defaultBehaviour;
		}
	}
}
