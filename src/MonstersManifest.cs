/*
 * Holds the list of per-monster manifests and finds one by identifier with a linear scan,
 * returning the first match or null.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonstersManifest : Manifest
{
    [SerializeField]
    List<MonsterManifest> m_monsters = new List<MonsterManifest>();
    public List<MonsterManifest> Monsters { get { return m_monsters; } }

    public MonsterManifest GetMonster(Definitions.MonsterDefinition definition)
    {
        return GetMonster(definition.MonsterIdentifier);
    }

    public MonsterManifest GetMonster(string monsterIdentifier)
    {
        for (int i = 0; i < m_monsters.Count; ++i)
        {
            MonsterManifest monster = m_monsters[i];
            // The identifier wrapper converts implicitly to string, so this compares identifier
            // text; an empty list or no match returns null.
            if (monster.Identifier == monsterIdentifier)
                return monster;
        }

        return null;
    }
}
