/*
 * Base for skill visuals kept as assets. Each use clones an effect, binds it with a Construct
 * overload to a behaviour, a context or a target, plays it as a coroutine and tears it down with
 * Destroy. Construct also clones and constructs every configured sub-effect the same way, building
 * a tree of runtime instances in m_activeSubEffects. Subclasses supply Play and Skip, and several
 * override Construct with their own per-target cloning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Skills;

public abstract class SkillEffect : ScriptableObject
{
	/// <summary>
	/// Keys used by the effects database. The effect matches any identifier in this list.
	/// </summary>
	public List<string> Identifiers = new List<string>();
	
	public GameObject VisualEffectPrefab;
	
	/// <summary>
	/// EffectTime is how long subclasses wait after playing. DestroyTime is the lifetime given to
	/// the prefabs they spawn.
	/// </summary>
	public float EffectTime = 1.0f;
	public float DestroyTime = 2.0f;

	[SerializeField]
	protected List<SkillEffect> m_subEffects = new List<SkillEffect>();
	protected List<SkillEffect> m_activeSubEffects;
	protected SkillBehaviour m_skillBehaviour;
	protected SkillEffectContext m_skillEffectContext;
	
	/// <summary>
	/// When set, effects act on this monster instead of the behaviour's first target.
	/// </summary>
	protected Monster m_targetOverride = null;
	
	public abstract IEnumerator Play();
	
	public abstract IEnumerator Skip();
	
	public virtual SkillEffect Construct(SkillBehaviour skillBehaviour)
	{
		m_skillBehaviour = skillBehaviour;
		
		m_activeSubEffects = new List<SkillEffect>();
		
		for (int i = 0; i < m_subEffects.Count; ++i)
		{
			// Instantiate copies the asset, so runtime state stays off the shared template. The
			// copy is then constructed with the same behaviour.
			SkillEffect subSkillEffect = UnityEngine.Object.Instantiate(m_subEffects[i]).Construct(m_skillBehaviour);
			m_activeSubEffects.Add(subSkillEffect);
		}
		
		return this;
	}

	public virtual SkillEffect Construct(SkillEffectContext skillEffectContext)
	{
		m_skillEffectContext = skillEffectContext;
		
		m_activeSubEffects = new List<SkillEffect>();
		
		for (int i = 0; i < m_subEffects.Count; ++i)
		{
			SkillEffect subSkillEffect = UnityEngine.Object.Instantiate(m_subEffects[i]).Construct(skillEffectContext);
			m_activeSubEffects.Add(subSkillEffect);
		}
		
		return this;
	}
	
	/// <summary>
	/// Passes the override down to every sub-effect, so the whole subtree aims at one monster.
	/// </summary>
	public virtual SkillEffect Construct(SkillBehaviour skillBehaviour, Monster targetOverride)
	{
		m_skillBehaviour = skillBehaviour;
		m_targetOverride = targetOverride;
		
		m_activeSubEffects = new List<SkillEffect>();
		
		for (int i = 0; i < m_subEffects.Count; ++i)
		{
			SkillEffect subSkillEffect = UnityEngine.Object.Instantiate(m_subEffects[i]).Construct(m_skillBehaviour, targetOverride);
			m_activeSubEffects.Add(subSkillEffect);
		}
		
		return this;
	}
	
	/// <summary>
	/// Destroys each clone's own sub-effects before destroying the clone object, working depth
	/// first. The effect itself is left for its owner to destroy. Before Construct the list is null
	/// and nothing happens.
	/// </summary>
	public virtual void Destroy()
	{
		if (m_activeSubEffects != null)
		{
			for (int i = 0; i < m_activeSubEffects.Count; ++i)
			{
				m_activeSubEffects[i].Destroy();
				GameObject.Destroy(m_activeSubEffects[i]);
			}
			m_activeSubEffects.Clear();
		}
	}
}
