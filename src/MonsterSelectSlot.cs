/*
 * A lineup slot owning at most one pooled portrait and toggling its empty-state visuals.
 */
using System.Collections.Generic;
using UnityEngine;

using MelriLor.Core;
using Definitions;
public class MonsterSelectSlot : MonoBehaviour
{
    public List<GameObject> ActiveStateObjects;
    public List<GameObject> DisabledStateObjects;

    public GameObject PortraitHolder;

    MonsterPortrait m_portrait;

    public	MonsterPortrait	Portrait
    {
        get{ 
            return m_portrait;
        }
    }

    public bool Empty
    {
    	get{
    		return m_portrait == null;
    	}
    }

    /// <summary>
    /// Clears first so a replaced portrait has its events removed and returns to the pool.
    /// </summary>
    public void SetMonster(MonsterPortrait portrait)
    {
    	Clear();
    	m_portrait = portrait;
    }

    public void Clear()
    {
        if (m_portrait != null)
        {
            m_portrait.ClearEvents();
            SceneSingleton<ObjectPool>.Instance.Despawn(m_portrait.gameObject);
            m_portrait = null;
        }
    }

    /// <summary>
    /// Only an empty slot changes: active and disabled objects are set opposite to each other, and
    /// a filled slot keeps its look.
    /// </summary>
    public void SetActive(bool active)
    {
        if(Empty)
        {
            for (int i = 0; i < ActiveStateObjects.Count; i++)
            {
                ActiveStateObjects[i].SetActive(active);
            }

            for (int i = 0; i < DisabledStateObjects.Count; i++)
            {
                DisabledStateObjects[i].SetActive(!active);
            }
        }
    }

    /// <summary>
    /// False for an empty slot; otherwise compares the portrait's monster with ==.
    /// </summary>
    public bool Contains(MonsterDefinition definition)
    {
        if(m_portrait != null)
        {
            return m_portrait.Monster == definition;
        }

        return false;
    }
}
