/*
 * Holds the graphic and icon resource handles for one monster and manages their retain and
 * release. Construct must run first: it copies handles from the graphics of the monster's payload
 * and looks up icons and callouts for each activated skill. Load then retains them as a coroutine
 * and sets a loaded flag at the end. The three battle prefabs go in one LoadResources batch, and
 * the rest are retained one after another. OnDestroy releases only when that flag is set, so
 * releases pair with a completed Load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Monster))]
public class MonsterGraphics : MonoBehaviour
{
    /// <summary>
    /// These handles are filled by Construct, and the properties below expose them as GameObject or
    /// Sprite through conversions of the resource types.
    /// </summary>
    private GameObjectResource m_battlePortrait = null;
    private GameObjectResource m_battlePortraitHolder = null;
    private GameObjectResource m_battleLandscapeHolder = null;

    private GameObjectResource m_playerCutout = null;
    private GameObjectResource m_enemyCutout = null;
    private SpriteResource m_classIcon = null;

    private bool m_loaded = false;

    [Header("Skill Icons")]
    public Dictionary<Skills.ActivatedSkill, SpriteResource> Activated = new Dictionary<Skills.ActivatedSkill, SpriteResource>();
    public Dictionary<Skills.ActivatedSkill, SpriteResource> ActivatedLarge = new Dictionary<Skills.ActivatedSkill, SpriteResource>();
    public Dictionary<Skills.ActivatedSkill, GameObjectResource> SkillCallout = new Dictionary<Skills.ActivatedSkill, GameObjectResource>();

	public GameObject BattlePortrait { get { return m_battlePortrait; } }
	public GameObject BattlePortraitHolder { get { return m_battlePortraitHolder; } }
	public GameObject BattleLandscapeHolder { get { return m_battleLandscapeHolder; } }
    public GameObject PlayerCutout { get { return m_playerCutout; } }
	public GameObject EnemyCutout { get { return m_enemyCutout; } }
	public Sprite ClassIcon { get { return m_classIcon; } }
	
	public void Construct(Monster monster)
    {
        MonsterManifest.MonsterGraphics graphics = monster.Definition.Payload.GetGraphics(monster.Definition);
	    m_battlePortrait = graphics.BattlePortrait;
	    // Boss monsters use the single boss holder for both the portrait and the landscape layout.
	    if (monster.Definition.BossMonster)
	    {
	        m_battlePortraitHolder = graphics.BattleBossHolder;
	        m_battleLandscapeHolder = graphics.BattleBossHolder;
	    }
	    else
	    {
	        m_battlePortraitHolder = graphics.BattlePortraitHolder;
	        m_battleLandscapeHolder = graphics.BattleLandscapeHolder;
	    }
   
        m_playerCutout = graphics.PlayerCutout;
        m_enemyCutout = graphics.EnemyCutout;
        m_classIcon = graphics.ClassIcon;

        SkillBehaviourIcons icons = MonsterFactory.Instance.Icons;
        for (int i = 0; i < monster.ActivatedSkills.Skills.Count; ++i)
        {
            Skills.ActivatedSkill skill = monster.ActivatedSkills.Skills[i];
            
            // Normal and large icons are looked up separately, and a null result leaves that skill
            // out of the matching dictionary.
            SpriteResource skillIcon = icons.TryGetIconSkills(skill.Definition);
            if (skillIcon != null)
            {
                Activated[skill] = skillIcon;
            }
            
            skillIcon = icons.TryGetLargeIconSkills(skill.Definition);
            if (skillIcon != null)
            {
                ActivatedLarge[skill] = skillIcon;
            }
            
            // Callouts are collected here, retained in Load and released in OnDestroy.
            GameObjectResource callout = monster.Definition.Payload.GetSkillCallout(skill.Definition.CalloutID);
            if (callout != null)
            {
                SkillCallout[skill] = callout;
            }
        }
	}
    /// <summary>
    /// Reads the handles set by Construct, so calling it first retains nothing except whatever the
    /// dictionaries already hold.
    /// </summary>
    public IEnumerator Load()
    {
        // load graphics
        var resources = new List<GameObjectResource>();
        
        if(m_battlePortrait)
        {
            resources.Add(m_battlePortrait);
        }
        
        if(m_battlePortraitHolder)
        {
            resources.Add(m_battlePortraitHolder);
        }
        
        if(m_battleLandscapeHolder)
        {
            resources.Add(m_battleLandscapeHolder);
        }
        
        // The battle prefabs are awaited as one batch before the remaining handles are retained
        // one by one.
        yield return AsyncOperationExtensions.LoadResources(resources);

        if (m_playerCutout != null)
        {
            yield return m_playerCutout.Retain();
        }
        
        if (m_enemyCutout != null)
        {
            yield return m_enemyCutout.Retain();
        }
        
        if (m_classIcon != null)
        {
            yield return m_classIcon.Retain();
        }

        // child icons
        foreach (var kvp in Activated)
        {
            yield return kvp.Value.Retain();
        }

        foreach (var kvp in ActivatedLarge)
        {
            yield return kvp.Value.Retain();
        }

        foreach (var kvp in SkillCallout)
        {
            yield return kvp.Value.Retain();
        }

        // This is set only after every retain has been awaited, so if the object is destroyed
        // before this point, OnDestroy releases nothing.
        m_loaded = true;
    }

    /// <summary>
    /// Releases each handle retained in Load; each handle is checked for null first.
    /// </summary>
    void OnDestroy()
    {
        if (m_loaded)
        {
            if (m_battlePortrait != null)
            {
                m_battlePortrait.Release();
            }
            if (m_battlePortraitHolder != null)
            {
                m_battlePortraitHolder.Release();
            }
            if (m_battleLandscapeHolder != null)
            {
                m_battleLandscapeHolder.Release();
            }
            if(m_playerCutout != null)
            {
                m_playerCutout.Release();
            }
            if (m_enemyCutout != null)
            {
                m_enemyCutout.Release();
            }
            if (m_classIcon != null)
            {
                m_classIcon.Release();
            }

            foreach(var icon in Activated)
            {
                icon.Value.Release();
            }

            foreach (var icon in ActivatedLarge)
            {
                icon.Value.Release();
            }

            foreach (var callout in SkillCallout)
            {
                callout.Value.Release();
            }

            // Cleared after releasing, so the handles are released at most once for each completed
            // Load.
            m_loaded = false;
        }
    }
}
